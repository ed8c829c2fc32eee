/*
 * Wraps the native energy-management driver calls imported from EmDriver to report and change the
 * battery charging, temporary and overnight-charge modes. It also decides per machine whether a
 * feature is offered by matching SMBIOS data against filter lists. Callers reach it through the
 * single instance that GetInstance creates lazily. The FillResponseWith... methods translate the
 * raw integers from the driver into contract enum values, and the Get... methods wrap those values
 * in a BatteryMgmtResponse. IsInSupportedList shares the ListParser singleton, which keeps the
 * filters of the most recently parsed feature name between calls.
 */
using System;
using Evritra.Modern.Contracts.BatteryInformation;
using Evritra.Modern.Contracts.BatteryManagement;
using System.Text.RegularExpressions;

using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;
using System.Runtime.InteropServices;
using Evritra.Modern.Plugins.IdeaNotebookPlugin;
using static EnergyManagement.EmDriver;

namespace IdeaNotebookAddin
{
    public partial class BatteryAgent : IBatteryInformation, IBatteryManagement, IDisposable
    {
        /// <summary>
        /// Holds the single shared instance; it is set on the first GetInstance call and is never
        /// cleared here.
        /// </summary>
        private static BatteryAgent g_batteryAgent = null;

        private static string ADAPTER_SUPPORTED = "Supported";
        private static string ADAPTER_LIMITED = "Limited";
        private static string ADAPTER_NOTSUPPORTED = "NotSupported";

        private static int IsProcessingBatInfoRequest = 0;
        private static System.Threading.Mutex mut_batInfo = new System.Threading.Mutex();
        private static BatteryInformationResponse LastResponse = null;

        /// <summary>
        /// These names equal the Feature names built in ListParser.GetFeatureList, so passing them
        /// to IsInSupportedList selects those filter lists.
        /// </summary>
        private const string FEATURE_NAME_QUICK_CHARGE      = "QuickCharge";
        private const string FEATURE_NAME_CONSERVATION_MODE = "ConservationMode";
        
        // "Quick Charge" mode uses the value "Quick"
        private const string BATTERY_CHARGE_MODE_VALUE   = "BatteryChargeMode";
        private const string BATTERY_CHARGE_MODE_NORMAL  = "Normal";
        private const string BATTERY_CHARGE_MODE_EXPRESS = "Quick";
        private const string BATTERY_CHARGE_MODE_STORAGE = "Storage";

        private const int NIGHT_CHARGE_MODE_MAX = 3;

        private Nullable<bool> m_bIsInSupportedList;
        private Nullable<bool> m_bShowConservationModeByUI;

        private BatteryAgent()
        {
        }
        private void PopulateCurrentValueFromReadResource()
        {
        }

        /// <summary>
        /// Creates the instance and logs once on the first call; every later call returns the same
        /// object.
        /// </summary>
        public static BatteryAgent GetInstance()
        {
            if (g_batteryAgent == null)
            {
                g_batteryAgent = new BatteryAgent();
                Logger.Info(@"BatteryAgent created");
            }
            return g_batteryAgent;

        }

        /// <summary>
        /// Strips each '0x' prefix together with any spaces, tabs, '{' or '_' just before it and
        /// any spaces or tabs just after it. For example "{0x1F, 0x2A}" becomes "1F,2A}", because
        /// "{0x" and " 0x" are removed while the comma and the closing brace stay.
        /// </summary>
        public static string ReplaceHexadecimalSymbols(string txt)
        {
            string r = "([ \\t{_]*0x[ \\t]*)";
            return Regex.Replace(txt, r, string.Empty, RegexOptions.Compiled);
        }

        /// <summary>
        /// Get shared driver EM spec version
        /// </summary>
        /// <returns>Version number of EM SPEC implementation</returns>
        public static int GetEmSpecVersion()
        {
            return EmGetEMSpecVersion();
        }

        /// <summary>
        /// Re-parses the shared ListParser only when the requested name differs from the last one
        /// parsed, then tries the filters in list order. The first filter whose non-empty criteria
        /// all match decides the result with its Value. Returns true when the feature has no
        /// filters, which includes an unknown name that parses to an empty list. Returns null when
        /// filters exist but none matches, or when matching throws.
        /// </summary>
        public Nullable<bool> IsInSupportedList(ISmbInfo info, string featureName)
        {
            var parser = ListParser.GetInstance();
            if(!parser.ParsedFeatureName.Equals(featureName))
            {
              parser.Parse(featureName);
            }
            
            if(parser.FilterList != null && parser.FilterList.Count > 0)
            {
              try
              {
                foreach (Filter para in parser.FilterList)
                {
                    // A criterion left null or empty is skipped, so a filter with only a
                    // BIOSVersion pattern accepts any brand or model. Brand, sub-brand and
                    // enclosure type are compared as whole strings ignoring case.
                    if(!string.IsNullOrEmpty(para.Brand) &&
                      !info.Brand.ToString().Equals(para.Brand, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    if(!string.IsNullOrEmpty(para.SubBrand) &&
                      !info.SubBrand.Equals(para.SubBrand, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    if(!string.IsNullOrEmpty(para.EnclosureType) &&
                      !info.EvritraEnclosureType.ToString().Equals(para.EnclosureType, StringComparison.InvariantCultureIgnoreCase))
                        continue;

                    // Family, BIOS version, BIOS date, MTM and SKU are regular expressions. Both
                    // sides are lowercased and Regex.Match is unanchored, so "8HCN.*" becomes
                    // "8hcn.*" and matches a value that contains 8HCN anywhere, in any case.
                    if(!string.IsNullOrEmpty(para.Family) &&
                      !Regex.Match(info.Family.ToLower(), para.Family.ToLower()).Success)
                        continue;

                    if(!string.IsNullOrEmpty(para.BIOSVersion) &&
                      !Regex.Match(info.BiosVersion.ToLower(), para.BIOSVersion.ToLower()).Success)
                        continue;

                    if(!string.IsNullOrEmpty(para.BIOSDate) &&
                      !Regex.Match(info.BiosDate.ToLower(), para.BIOSDate.ToLower()).Success)
                        continue;

                    if(!string.IsNullOrEmpty(para.MTM) &&
                      !Regex.Match(info.Mtm.ToLower(), para.MTM.ToLower()).Success)
                        continue;

                    if(!string.IsNullOrEmpty(para.SKU) &&
                      !Regex.Match(info.Sku.ToLower(), para.SKU.ToLower()).Success)
                        continue;

                    // All the set criteria matched, so this filter decides and later filters are
                    // not looked at.
                    return para.Value;
                }
              }
              catch (Exception e)
              {
                // An invalid pattern or a null property on info ends up here. The error is logged
                // and the method falls through to return null instead of throwing.
                Logger.Info("Error occurred when match with regular expression: " + e.Message);
              }
              return null;
            }
            // No filters for the feature means no restriction, so the feature is treated as
            // supported.
            return true;
        }

        /// <summary>
        /// Make sure the underlying driver is installed, EM compatible and present.
        /// </summary>
        /// <returns>true if compatible and present, false otherwise.</returns>
        public bool IsEmDriverInstalled()
        {
            // Only a support value of exactly 1 counts as installed; any other value, including 0,
            // gives false.
            return EmGetEmSupport() == 1;
        }

        public bool IsEmMissing()
        {
            // True when the driver reports itself present (any non-zero value) but reports no EM
            // support (0). A support value other than 0 or 1 makes both this and
            // IsEmDriverInstalled false.
            return (EmIsDriverPresent() != 0 && EmGetEmSupport() == 0);
        }

        /// <summary>
        /// Builds a flag set: Normal is always included, Express is added when
        /// DoesSupportRapidChargeMode is true, and Storage is added when
        /// DoesSupportConservationMode is true. For example, a machine without rapid charge but
        /// with conservation gets Normal | Storage.
        /// </summary>
        public SupportedBatteryChargeModeType GetSupportedChargingMode()
        {
            // Normal charging is supported by default
            SupportedBatteryChargeModeType rtVal = SupportedBatteryChargeModeType.Normal;

            if (DoesSupportRapidChargeMode())
            {
                rtVal = SupportedBatteryChargeModeType.Normal | SupportedBatteryChargeModeType.Express;
            }

            if (DoesSupportConservationMode())
            {
                rtVal |= SupportedBatteryChargeModeType.Storage;
            }
            return rtVal;
        }

        /// <summary>
        /// Maps driver codes 1, 2 and 3 to Normal, Express and Storage. Code 0 returns the enum's
        /// zero value, not null, while any other code is logged and returns null.
        /// </summary>
        public Nullable<BatteryChargeModeType> FillResponseWithCurrentChargingMode(Int32 nMode)
        {
            BatteryChargeModeType batteryMode = (BatteryChargeModeType)0;
            switch (nMode)
            {
                case 0:
                    break;
                case 1:
                    batteryMode = BatteryChargeModeType.Normal;
                    break;
                case 2:
                    batteryMode = BatteryChargeModeType.Express;
                    break;
                case 3:
                    batteryMode = BatteryChargeModeType.Storage;
                    break;
                default:
                    Logger.Info("GetBatteryStatus retrieved unknown charge mode " + nMode + ", return null instead");
                    return null;
            }

            return batteryMode;
        }

        /// <summary>
        /// Reads the driver code as three bits: 1 is BatteryMaxRun, 2 is LimitCharging and 4 is
        /// QuickFullCharge. So 5 gives BatteryMaxRun | QuickFullCharge and 0 gives the zero value;
        /// codes outside 0 to 7 are logged and return null.
        /// </summary>
        public Nullable<BatteryTemporaryModeType> FillResponseWithCurrentTemporaryMode(Int32 nMode)
        {
            BatteryTemporaryModeType temporaryMode = (BatteryTemporaryModeType)0;
            switch (nMode)
            {
                case 0:
                    break;
                case 1:
                    temporaryMode = BatteryTemporaryModeType.BatteryMaxRun;
                    break;
                case 2:
                    temporaryMode = BatteryTemporaryModeType.LimitCharging;
                    break;
                case 3:
                    temporaryMode = BatteryTemporaryModeType.BatteryMaxRun | BatteryTemporaryModeType.LimitCharging;
                    break;
                case 4:
                    temporaryMode = BatteryTemporaryModeType.QuickFullCharge;
                    break;
                case 5:
                    temporaryMode = BatteryTemporaryModeType.BatteryMaxRun | BatteryTemporaryModeType.QuickFullCharge;
                    break;
                case 6:
                    temporaryMode = BatteryTemporaryModeType.LimitCharging | BatteryTemporaryModeType.QuickFullCharge;
                    break;
                case 7:
                    temporaryMode = BatteryTemporaryModeType.BatteryMaxRun | BatteryTemporaryModeType.LimitCharging | BatteryTemporaryModeType.QuickFullCharge;
                    break;
                default:
                    Logger.Info("GetBatteryTemporaryMode retrieved unknown temporary mode " + nMode + ", return null instead");
                    return null;
            }

            return temporaryMode;
        }

        /// <summary>
        /// Maps 1 to Enable, 2 to Disable and 3 to both flags. Code 0 keeps NotSupported, and any
        /// other code is logged and returns null.
        /// </summary>
        public Nullable<BatteryNightChargeModeType> FillResponseWithCurrentNightChargeMode(Int32 nMode)
        {
            BatteryNightChargeModeType nightChargeMode = BatteryNightChargeModeType.NotSupported;
            switch (nMode)
            {
                case 0:
                    break;
                case 1:
                    nightChargeMode = BatteryNightChargeModeType.Enable;
                    break;
                case 2:
                    nightChargeMode = BatteryNightChargeModeType.Disable;
                    break;
                case 3:
                    nightChargeMode = BatteryNightChargeModeType.Enable | BatteryNightChargeModeType.Disable;
                    break;
                default:
                    Logger.Info("GetBatteryNightChargeMode retrieved unknown night charge mode " + nMode + ", return null instead");
                    return null;
            }

            return nightChargeMode;
        }

        /// <summary> Get battery temporary mode</summary>
        /// <returns> a BatteryMgmtRespsonse object</returns>
        public virtual BatteryMgmtResponse GetBatteryTemporaryMode()
        {
            Int32 mode = EmGetBatteryMode();

            BatteryMgmtResponse response = new BatteryMgmtResponse();
            // This stays null in the response when the driver reports a code outside 0 to 7; the
            // driver is queried on every call.
            response.BatteryTemporaryMode = FillResponseWithCurrentTemporaryMode(mode);

            return response;
        }

        /// <summary> Get battery night charge mode</summary>
        /// <returns> a BatteryMgmtRespsonse object</returns>
        public virtual BatteryMgmtResponse GetBatteryNightChargeMode()
        {
            Int32 mode = EmGetNightCharge();

            BatteryMgmtResponse response = new BatteryMgmtResponse();
            response.BatteryNightChargeMode = FillResponseWithCurrentNightChargeMode(mode);
            return response;
        }

        /// <summary> Set battery night charge mode</summary>
        /// <returns> a BatteryMgmtResponse object</returns>
        public virtual BatteryMgmtResponse SetBatteryNightChargeMode(BatteryMgmtRequest request)
        {
            // The checks run in order: a null request, then a request without a night charge mode,
            // then the range. Each failure is logged before the exception is thrown.
            if (request == null)
            {
                Logger.Info("SetBatteryNightChargeMode received null request");
                throw new ArgumentNullException("request", "Argument cannot be null.");
            }

            // For a Nullable value, Equals(null) is true exactly when no value is set, so this
            // catches a missing mode without reading Value.
            if (request.BatteryNightChargeMode.Equals(null))
            {
                Logger.Info("SetBatteryNightChargeMode received null charge mode");
                throw new NullReferenceException("Income battery night charge mode is null.");
            }

            int nRequestedMode = (int)request.BatteryNightChargeMode.Value;
            // Accepted values run from the numeric value of Enable up to NIGHT_CHARGE_MODE_MAX
            // (3). Anything outside that range falls through to the exception at the end.
            if (nRequestedMode >= (int)BatteryNightChargeModeType.Enable && nRequestedMode <= NIGHT_CHARGE_MODE_MAX)
            {
                Int32 nMode = EmSetNightCharge(nRequestedMode);
                BatteryMgmtResponse response = new BatteryMgmtResponse();
                // The driver's return value is cast straight into the enum instead of going
                // through FillResponseWithCurrentNightChargeMode, so an unexpected code is kept
                // rather than becoming null.
                response.BatteryNightChargeMode = (BatteryNightChargeModeType)nMode;
                string logInfo = @"not supported";
                if (response.BatteryNightChargeMode != null)
                {
                    // Only an exact Enable or Disable gets its own log word; combined flags or any
                    // other value are logged as "not supported".
                    switch (response.BatteryNightChargeMode)
                    {
                        case BatteryNightChargeModeType.Enable:
                            logInfo = @"enabled";
                            break;
                        case BatteryNightChargeModeType.Disable:
                            logInfo = @"disabled";
                            break;
                        default:
                            break;
                    }
                }

                Logger.Info("overnight battery charging is " + logInfo);
                return response;
            }

            Logger.Info("SetBatteryNightChargeMode received invalid charge mode: " + request.BatteryNightChargeMode.Value);
            // Reached only for out-of-range values; a plain Exception carrying the rejected value
            // is thrown.
            throw new Exception(String.Format("Income battery night charge mode: {0} is invalid.", request.BatteryNightChargeMode.Value));
        }

        /// <summary>
        /// Turns overnight charging off, but only when the driver's current reading differs from
        /// the numeric value of NotSupported. Machines that report NotSupported are never sent a
        /// set command.
        /// </summary>
        public virtual void RestoreNightChargeMode()
        {
            Logger.Info("RestoreNightChargeMode Entry");

            if (EmGetNightCharge() != (int)BatteryNightChargeModeType.NotSupported)
            {
                Logger.Info("RestoreNightChargeMode: Support NightChargeMode. Do Restore");
                EmSetNightCharge((int)BatteryNightChargeModeType.Disable);
            }
            else
            {
                Logger.Info("RestoreNightChargeMode: Don't support NightChargeMode");
            }
        }

        /// <summary>
        /// Overload Dispose method
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            // Nothing is held to release, so both the disposing path and the finalizer path end
            // without work.
            if (!disposing)
                return;

        }

        /// <summary>
        /// Releases the unmanaged resources used by this instance and optionally disposes of the managed
        /// resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // Keeps the runtime from running a finalizer on an object that has already been
            // disposed.
            GC.SuppressFinalize(this);
        }
    }
}
