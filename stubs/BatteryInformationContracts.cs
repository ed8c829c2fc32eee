// Stand-in for the host's battery-information contracts: the members that BatteryAgent uses.
namespace Evritra.Modern.Contracts.BatteryInformation
{
    public class CapabilityResponse
    {
        public bool IsSupported { get; set; }
    }

    public class BatteryInformationResponse
    {
        public string AdapterStatus { get; set; }
    }
}
