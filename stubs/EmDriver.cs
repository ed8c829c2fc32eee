// Stand-in for the Energy Management (EM) driver, a device: it keeps the driver's values in the
// key=value file named by EM_DRIVER_STATE (default: a file in the temp folder), read on each call,
// so that a value set by one process is read by the next. Edit the file to emulate another machine.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace EnergyManagement
{
    public static class EmDriver
    {
        private static readonly Dictionary<string, int> Defaults = new Dictionary<string, int>
        {
            { "SpecVersion", 1 }, { "EmSupport", 1 }, { "DriverPresent", 1 }, { "ChargeMode", 1 },
            { "BatteryMode", 0 }, { "NightCharge", 2 }, { "AdapterStatus", 1 }
        };

        private static string StatePath()
        {
            string path = Environment.GetEnvironmentVariable("EM_DRIVER_STATE");
            return string.IsNullOrEmpty(path) ? Path.Combine(Path.GetTempPath(), "em-driver-state.txt") : path;
        }

        private static Dictionary<string, int> Load()
        {
            Dictionary<string, int> values = new Dictionary<string, int>(Defaults);
            string path = StatePath();
            if (File.Exists(path))
            {
                foreach (string line in File.ReadAllLines(path))
                {
                    string[] pair = line.Split('=', 2);
                    if (pair.Length == 2 && int.TryParse(pair[1].Trim(), out int value))
                        values[pair[0].Trim()] = value;
                }
            }
            return values;
        }

        private static int Get(string key)
        {
            return Load()[key];
        }

        private static int Set(string key, int value)
        {
            Dictionary<string, int> values = Load();
            values[key] = value;
            File.WriteAllLines(StatePath(), values.Select(pair => pair.Key + "=" + pair.Value));
            return value;
        }

        public static int EmGetEMSpecVersion() { return Get("SpecVersion"); }
        public static int EmGetEmSupport() { return Get("EmSupport"); }
        public static int EmIsDriverPresent() { return Get("DriverPresent"); }
        public static int EmGetChargeMode() { return Get("ChargeMode"); }
        public static int EmSetChargeMode(int mode) { return Set("ChargeMode", mode); }
        public static int EmGetBatteryMode() { return Get("BatteryMode"); }
        public static int EmGetNightCharge() { return Get("NightCharge"); }
        public static int EmSetNightCharge(int mode) { return Set("NightCharge", mode); }
        public static int EmGetAdapterStatus() { return Get("AdapterStatus"); }
    }
}
