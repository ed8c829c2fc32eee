// Stand-in for the host's battery-management contracts: the members that BatteryAgent uses.
using System;

namespace Evritra.Modern.Contracts.BatteryManagement
{
    [Flags]
    public enum BatteryChargeModeType
    {
        Normal = 1,
        Express = 2,
        Storage = 4
    }

    [Flags]
    public enum SupportedBatteryChargeModeType
    {
        Normal = 1,
        Express = 2,
        Storage = 4
    }

    [Flags]
    public enum BatteryTemporaryModeType
    {
        BatteryMaxRun = 1,
        LimitCharging = 2,
        QuickFullCharge = 4
    }

    public enum BatteryNightChargeModeType
    {
        NotSupported = 0,
        Enable = 1,
        Disable = 2
    }

    public class CapabilityResponse
    {
        public SupportedBatteryChargeModeType SupportedChargeMode { get; set; }
    }

    public class BatteryMgmtRequest
    {
        public BatteryChargeModeType? BatteryChargeMode { get; set; }
        public BatteryNightChargeModeType? BatteryNightChargeMode { get; set; }
    }

    public class BatteryMgmtResponse
    {
        public BatteryChargeModeType? BatteryChargeMode { get; set; }
        public BatteryTemporaryModeType? BatteryTemporaryMode { get; set; }
        public BatteryNightChargeModeType? BatteryNightChargeMode { get; set; }
    }
}
