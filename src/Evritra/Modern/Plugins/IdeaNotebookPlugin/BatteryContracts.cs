/*
 * Declares the two contracts through which a host calls BatteryAgent. Both declare GetCapability
 * with same-named return types from different namespaces, so an implementer of both must implement
 * at least one of them explicitly.
 */
using Evritra.Modern.Contracts.BatteryInformation;
using Evritra.Modern.Contracts.BatteryManagement;

namespace Evritra.Modern.Plugins.IdeaNotebookPlugin
{
    public  interface IBatteryInformation
    {
        Evritra.Modern.Contracts.BatteryInformation.CapabilityResponse GetCapability();
        BatteryInformationResponse GetBatteryInformation();
    }

    public interface IBatteryManagement
    {
        Evritra.Modern.Contracts.BatteryManagement.CapabilityResponse GetCapability();
        BatteryMgmtResponse GetBatteryStatus();

        BatteryMgmtResponse GetBatteryChargeMode();
        BatteryMgmtResponse SetBatteryChargeMode(BatteryMgmtRequest request);

        BatteryMgmtResponse GetBatteryTemporaryMode();

        void RestoreChargeMode();
    }
}
