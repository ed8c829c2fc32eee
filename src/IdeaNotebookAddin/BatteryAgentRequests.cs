/*
 * Serves BatteryAgent's battery-information and battery-management calls by turning each one into
 * EM driver calls and decoding the raw integers those calls return. Capability answers depend
 * first on whether the EM driver is installed. Adapter-status reads are serialized by a mutex, and
 * a caller that arrives during a read gets the previous answer. Setting a charge mode maps the
 * request to a driver code with ToDriverChargeMode. The mode is written only when it is a single
 * known mode that the machine's supported set also contains.
 */
using System;
using Evritra.Modern.Contracts.BatteryInformation;
using Evritra.Modern.Contracts.BatteryManagement;

using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;
using Evritra.Modern.Plugins.IdeaNotebookPlugin;
using static EnergyManagement.EmDriver;

namespace IdeaNotebookAddin
{
    public partial class BatteryAgent
    {
        private bool DoesSupportRapidChargeMode()
        {
            // IsInSupportedList can give null as well as true or false. Because of the "!= false"
            // comparison, null counts as support here, and only an explicit false rules the
            // feature out.
            return IsInSupportedList(new SmbInfo(), FEATURE_NAME_QUICK_CHARGE) != false;
        }

        private bool DoesSupportConservationMode()
        {
            return IsInSupportedList(new SmbInfo(), FEATURE_NAME_CONSERVATION_MODE) != false;
        }

        Evritra.Modern.Contracts.BatteryInformation.CapabilityResponse IBatteryInformation.GetCapability()
        {
            Evritra.Modern.Contracts.BatteryInformation.CapabilityResponse response = new Evritra.Modern.Contracts.BatteryInformation.CapabilityResponse();
            // This answer is only whether the driver is installed; this method does not read
            // adapter status or any mode.
            response.IsSupported = IsEmDriverInstalled();
            return response;
        }

        /// <summary> Get the power adapter's status</summary>
        /// <returns> a BatteryInformationResponse object, the last one while another call is reading</returns>
        public virtual BatteryInformationResponse GetBatteryInformation()
        {
            // While another call holds the mutex and has set the flag, a caller gets the previous
            // answer at once instead of waiting. If no answer has been stored yet, the caller
            // waits for the mutex instead.
            if (IsProcessingBatInfoRequest == 1 && LastResponse != null)
            {
                return LastResponse;
            }

            mut_batInfo.WaitOne();
            IsProcessingBatInfoRequest = 1;
            try
            {
                BatteryInformationResponse response = new BatteryInformationResponse();
                // Raw 1 and 2 are the only recognized statuses. Any other value, such as 0 or a
                // negative number, falls to not supported.
                switch (EmGetAdapterStatus())
                {
                    case 1:
                        response.AdapterStatus = ADAPTER_SUPPORTED;
                        break;
                    case 2:
                        response.AdapterStatus = ADAPTER_LIMITED;
                        break;
                    default:
                        response.AdapterStatus = ADAPTER_NOTSUPPORTED;
                        break;
                }
                // This answer is kept so that callers arriving during the next read can be handed
                // it.
                LastResponse = response;
                return response;
            }
            finally
            {
                // Both steps are in finally, so a throwing driver call still releases the mutex.
                // Without that, the flag would stay at 1 and later callers would keep receiving
                // the stale answer.
                IsProcessingBatInfoRequest = 0;
                mut_batInfo.ReleaseMutex();
            }
        }

        Evritra.Modern.Contracts.BatteryManagement.CapabilityResponse IBatteryManagement.GetCapability()
        {
            Evritra.Modern.Contracts.BatteryManagement.CapabilityResponse response = new Evritra.Modern.Contracts.BatteryManagement.CapabilityResponse();
            // When the driver is absent, GetSupportedChargingMode is not called at all, and the
            // answer carries no flags, meaning no mode is offered.
            response.SupportedChargeMode = IsEmDriverInstalled() ? GetSupportedChargingMode() : (SupportedBatteryChargeModeType)0;
            return response;
        }

        /// <summary> Get battery charge mode, temporary mode and night charge mode</summary>
        /// <returns> a BatteryMgmtResponse object</returns>
        public virtual BatteryMgmtResponse GetBatteryStatus()
        {
            // The status is built from three separate driver reads, so it is not one atomic
            // snapshot. The charge-mode part comes from GetBatteryChargeMode, so a change there
            // shows up here too.
            BatteryMgmtResponse response = GetBatteryChargeMode();
            response.BatteryTemporaryMode = FillResponseWithCurrentTemporaryMode(EmGetBatteryMode());
            response.BatteryNightChargeMode = FillResponseWithCurrentNightChargeMode(EmGetNightCharge());
            return response;
        }

        /// <summary> Get battery charge mode</summary>
        /// <returns> a BatteryMgmtResponse object</returns>
        public virtual BatteryMgmtResponse GetBatteryChargeMode()
        {
            BatteryMgmtResponse response = new BatteryMgmtResponse();
            response.BatteryChargeMode = FillResponseWithCurrentChargingMode(EmGetChargeMode());
            return response;
        }

        /// <summary> Set battery charge mode</summary>
        /// <returns> a BatteryMgmtResponse object</returns>
        public virtual BatteryMgmtResponse SetBatteryChargeMode(BatteryMgmtRequest request)
        {
            if (request == null)
            {
                Logger.Info("SetBatteryChargeMode received null request");
                throw new ArgumentNullException("request", "Argument cannot be null.");
            }

            // Nullable Equals(null) is true when no value is set. An unset mode therefore throws
            // NullReferenceException, which a caller can tell apart from the ArgumentNullException
            // for a missing request.
            if (request.BatteryChargeMode.Equals(null))
            {
                Logger.Info("SetBatteryChargeMode received null charge mode");
                throw new NullReferenceException("Income battery charge mode is null.");
            }

            int nRequestedMode = ToDriverChargeMode(request.BatteryChargeMode.Value);
            // The zero check must come first because HasFlag accepts a combined value whenever all
            // of its bits are supported. For example, Normal | Express passes HasFlag on a machine
            // offering both, but it maps to driver code 0 and is rejected. The cast keeps the
            // numeric value, so this test relies on each mode having the same value in both enums.
            if (nRequestedMode != 0 && GetSupportedChargingMode().HasFlag((SupportedBatteryChargeModeType)request.BatteryChargeMode.Value))
            {
                BatteryMgmtResponse response = new BatteryMgmtResponse();
                // The answer is decoded from what EmSetChargeMode returns, not copied from the
                // request.
                response.BatteryChargeMode = FillResponseWithCurrentChargingMode(EmSetChargeMode(nRequestedMode));
                Logger.Info("battery charge mode is " + response.BatteryChargeMode);
                return response;
            }

            Logger.Info("SetBatteryChargeMode received invalid charge mode: " + request.BatteryChargeMode.Value);
            // Both unknown and unoffered modes end here without any driver write. The plain
            // Exception type is what callers and the tests rely on.
            throw new Exception(String.Format("Income battery charge mode: {0} is invalid.", request.BatteryChargeMode.Value));
        }

        public virtual void RestoreChargeMode()
        {
            Logger.Info("RestoreChargeMode Entry");

            // Without the driver this method only logs and returns; it raises nothing. With the
            // driver it writes Normal without checking the supported list.
            if (IsEmDriverInstalled())
            {
                Logger.Info("RestoreChargeMode: EM driver installed. Do Restore");
                EmSetChargeMode(ToDriverChargeMode(BatteryChargeModeType.Normal));
            }
            else
            {
                Logger.Info("RestoreChargeMode: EM driver not installed");
            }
        }

        // The inverse of FillResponseWithCurrentChargingMode; 0 for a mode the driver does not know
        private static int ToDriverChargeMode(BatteryChargeModeType mode)
        {
            // A combined value such as Normal | Express matches no case, so it maps to 0 just like
            // an unknown mode.
            switch (mode)
            {
                case BatteryChargeModeType.Normal:
                    return 1;
                case BatteryChargeModeType.Express:
                    return 2;
                case BatteryChargeModeType.Storage:
                    return 3;
                default:
                    return 0;
            }
        }
    }
}
