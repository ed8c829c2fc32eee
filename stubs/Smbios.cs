// Stand-in for the host's SMBIOS reader: reads this machine's values from the DMI folder
// (/sys/class/dmi/id, or the folder named by SMBIOS_PATH); a missing file reads as empty.
using System;
using System.IO;

namespace Evritra.VantageService.Utilities.DeviceInformation.Smbios
{
    public interface ISmbInfo
    {
        string Brand { get; }
        string SubBrand { get; }
        string EvritraEnclosureType { get; }
        string Family { get; }
        string BiosVersion { get; }
        string BiosDate { get; }
        string Mtm { get; }
        string Sku { get; }
    }

    public sealed class SmbInfo : ISmbInfo
    {
        public string Brand { get; }
        public string SubBrand { get; }
        public string EvritraEnclosureType { get; }
        public string Family { get; }
        public string BiosVersion { get; }
        public string BiosDate { get; }
        public string Mtm { get; }
        public string Sku { get; }

        public SmbInfo()
        {
            string folder = Environment.GetEnvironmentVariable("SMBIOS_PATH");
            if (string.IsNullOrEmpty(folder))
                folder = "/sys/class/dmi/id";
            BiosVersion = Read(folder, "bios_version");
            BiosDate = Read(folder, "bios_date");
            Mtm = Read(folder, "product_name");
            Family = Read(folder, "product_family");
            SubBrand = Read(folder, "product_version");
            Sku = Read(folder, "product_sku");
            Brand = Read(folder, "sys_vendor");
            EvritraEnclosureType = Read(folder, "chassis_type");
        }

        private static string Read(string folder, string name)
        {
            string path = Path.Combine(folder, name);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : string.Empty;
        }
    }
}
