/*
 * Decides whether a machine's system information qualifies for a battery feature, and turns raw
 * integer battery mode codes into flag enums. BatteryAgent is reached through GetInstance.
 * IsInSupportedList asks the ListParser singleton for the feature's ordered Filter list, reparsing
 * only when the requested feature differs from the last one parsed. It returns the Value of the
 * first filter whose every set attribute matches the ISmbInfo. Filter and Feature are
 * XML-serialisable records for those rules, and the two Fill methods decode bit fields, one of
 * them wrapped by GetBatteryTemporaryMode.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using System.Threading;
using Evritra.Modern.Utilities.Paths;
using Evritra.Modern.Utilities.Interface;
using Evritra.Modern.Utilities.Services;
using Evritra.Modern.Utilities.Services.Logging;
using Evritra.Modern.Utilities.Services.Pipe.Client;
using Evritra.Modern.Contracts.BatteryInformation;
using Evritra.Modern.Contracts.BatteryManagement;
using Evritra.Modern.Contracts.Pipe;
using Evritra.Modern.ImController.ImClient;
using Evritra.Modern.CoreTypes;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;

namespace Evritra.Modern.Plugins
{
    /// <summary>
    /// Each non-empty attribute is one condition on the machine; an attribute left null or empty is
    /// not checked, so a filter with no attributes matches any machine.
    /// </summary>
    [XmlType(TypeName = "Filter")]
    public sealed class Filter
    {
        private string m_brand;
        private string m_subBrand;
        private string m_enclosureType;
        private string m_family;
        private string m_biosVersion;
        private string m_biosDate;
        private string m_mtm;
        private string m_sku;
        private bool m_value;

        [XmlAttribute("brand")]
        public string Brand { get { return this.m_brand; } set { this.m_brand = value; } }
        [XmlAttribute("subbrand")]
        public string SubBrand { get { return this.m_subBrand; } set { this.m_subBrand = value; } }
        [XmlAttribute("enclosureType")]
        public string EnclosureType { get { return this.m_enclosureType; } set { this.m_enclosureType = value; } }
        [XmlAttribute("family")]
        public string Family { get { return this.m_family; } set { this.m_family = value; } }
        [XmlAttribute("biosVersion")]
        public string BIOSVersion { get { return this.m_biosVersion; } set { this.m_biosVersion = value; } }
        [XmlAttribute("biosDate")]
        public string BIOSDate { get { return this.m_biosDate; } set { this.m_biosDate = value; } }
        [XmlAttribute("MTM")]
        public string MTM { get { return this.m_mtm; } set { this.m_mtm = value; } }
        [XmlAttribute("SKU")]
        public string SKU { get { return this.m_sku; } set { this.m_sku = value; } }

        /// <summary>
        /// Stored as the element's text rather than an attribute; XmlSerializer reads it as
        /// xs:boolean, so text such as true or 1 gives true.
        /// </summary>
        [XmlText]
        public bool Value { get { return this.m_value; } set { this.m_value = value; } }

        public Filter()
        {
            // Value starts false, so a filter that sets no text reports false when it is the first
            // match.
            this.m_value = false;
        }
    }

    /// <summary>
    /// Pairs a feature name with its filters in order; the order matters because IsInSupportedList
    /// stops at the first filter that matches.
    /// </summary>
    [XmlType(TypeName = "Feature")]
    public sealed class Feature
    {
        private string m_name;
        private List<Filter> m_filterList;

        public Feature()
        {
            this.m_filterList = new List<Filter>();
        }

        [XmlAttribute("name")]
        public string Name { get { return this.m_name; } set { this.m_name = value; } }
        /// <summary>
        /// Serialised as repeated Filter child elements with no wrapping element.
        /// </summary>
        [XmlElement("Filter")]
        public List<Filter> Filters { get { return this.m_filterList; } set { this.m_filterList = value; } }
    }
}

namespace Evritra.Modern.Plugins.IdeaNotebookPlugin
{
    public partial class BatteryAgent : IBatteryInformation, IBatteryManagement, IDisposable
    {
        private static string ADAPTER_SUPPORTED = "Supported";
        private static string ADAPTER_LIMITED = "Limited";
        private static string ADAPTER_NOTSUPPORTED = "NotSupported";
        private static BatteryAgent g_batteryAgent = null;
        private static BatteryInformationResponse LastResponse = null;
        private static int IsProcessingBatInfoRequest = 0;
        private static Mutex mut_batInfo = new Mutex();
        private static string FEATURE_NAME_QUICK_CHARGE = "QuickCharge";
        private static string FEATURE_NAME_CONSERVATION_MODE = "ConservationMode";
        private static string BATTERY_CHARGE_MODE_VALUE = "BatteryChargeMode";
        private static string CHARGE_MODE_SET_BY_USER = "ChargeModeSetByUser";
        private static string BATTERY_CHARGE_MODE_NORMAL = "Normal";
        private static string BATTERY_CHARGE_MODE_EXPRESS = "Quick";
        private static string BATTERY_CHARGE_MODE_STORAGE = "Storage";
        private bool? m_bIsInSupportedList;
        private bool? m_bShowConservationModeByUI;

        /// <summary>
        /// Private so that instances come only from GetInstance.
        /// </summary>
        private BatteryAgent()
        {
            return;
        }

        public static int GetEmSpecVersion()
        {
            return (int)EMServices_InProc.EMGetSpecVersion();
        }

        /// <summary>
        /// Returns true when the feature has no filters, the first matching filter's Value when one
        /// matches, and null when none matches or matching throws. Brand, SubBrand and
        /// EnclosureType are compared case-insensitively as whole strings. Family, BIOSVersion,
        /// BIOSDate, MTM and SKU are regular expressions searched within the lowercased value, so
        /// 8HCN.* becomes 8hcn.* and succeeds on any BIOS version containing 8hcn.
        /// </summary>
        public bool? IsInSupportedList(ISmbInfo info, string featureName)
        {
            ListParser parser = ListParser.GetInstance();
            // Reparsing is skipped when the same feature was parsed last, so repeated checks of
            // one feature reuse the cached FilterList, while alternating features rebuild it each
            // time.
            if (!parser.ParsedFeatureName.Equals(featureName))
            {
                parser.Parse(featureName);
            }
            try
            {                
                if (parser.FilterList != null && parser.FilterList.Count > 0)
                {
                    foreach (Filter filter in parser.FilterList)
                    {
                        // && binds tighter than ||, so each clause rejects the filter only when
                        // that attribute is set and differs; any one rejecting clause moves on to
                        // the next filter.
                        if (!string.IsNullOrEmpty(filter.Brand) && !info.Brand.ToString().Equals(filter.Brand, StringComparison.InvariantCultureIgnoreCase)
                            || (!string.IsNullOrEmpty(filter.SubBrand) && !info.SubBrand.Equals(filter.SubBrand, StringComparison.InvariantCultureIgnoreCase))
                            || (!string.IsNullOrEmpty(filter.EnclosureType) && !info.EvritraEnclosureType.ToString().Equals(filter.EnclosureType, StringComparison.InvariantCultureIgnoreCase))
                            || (!string.IsNullOrEmpty(filter.Family) && !Regex.Match(info.Family.ToLower(), filter.Family.ToLower()).Success)
                            || (!string.IsNullOrEmpty(filter.BIOSVersion) && !Regex.Match(info.BiosVersion.ToLower(), filter.BIOSVersion.ToLower()).Success)
                            || (!string.IsNullOrEmpty(filter.BIOSDate) && !Regex.Match(info.BiosDate.ToLower(), filter.BIOSDate.ToLower()).Success)
                            || (!string.IsNullOrEmpty(filter.MTM) && !Regex.Match(info.Mtm.ToLower(), filter.MTM.ToLower()).Success)
                            || (!string.IsNullOrEmpty(filter.SKU) && !Regex.Match(info.Sku.ToLower(), filter.SKU.ToLower()).Success))
                        {
                            continue;
                        }
                        else
                        {
                            return filter.Value;
                        }
                    }
                    return null;
                }
                else
                {
                    return true;
                }                
            }
            catch (Exception ex)
            {
                // An invalid pattern in a filter, or a null field read from info, ends up here and
                // yields null.
                Logger.Log(Logger.LogSeverity.Error, "Error occurred when match with regular expression: " + ex.Message);
                return null;
            }
        }

        /// <summary>
        /// Decodes a code from 0 to 3: bit value 2 picks Express over Normal and bit value 1 adds
        /// Storage, so 3 gives Express|Storage, 1 gives Normal|Storage and 0 gives the enum's zero
        /// value. A code such as 4 is logged and returns null.
        /// </summary>
        public BatteryChargeModeType? FillResponseWithCurrentChargingMode(int nMode)
        {
            BatteryChargeModeType currentMode = (BatteryChargeModeType)0;

            if (nMode >= 0 && nMode <= 3)
            {
                if (nMode != 0)
                {
                    currentMode = (nMode & 2) == 0 ? BatteryChargeModeType.Normal : BatteryChargeModeType.Express;
                    if ((nMode & 1) != 0)
                        currentMode |= BatteryChargeModeType.Storage;
                }
            }
            else
            {
                Logger.Log(Logger.LogSeverity.Error, "GetBatteryStatus retrieved unknown charge mode {0}, return null instead", nMode);
                return null;
            }
            return currentMode;
        }

        /// <summary>
        /// Decodes a code from 0 to 7: bit value 1 picks Express over Normal, 2 adds Full and 4
        /// adds Discharge, so 6 gives Normal|Full|Discharge and 5 gives Express|Discharge. 0 gives
        /// the zero value, and codes outside 0 to 7 are logged and return null.
        /// </summary>
        public BatteryTemporaryModeType? FillResponseWithCurrentTemporaryMode(int nMode)
        {
            BatteryTemporaryModeType currentMode = (BatteryTemporaryModeType)0;

            if (nMode >= 0 && nMode <= 7)
            {
                if (nMode != 0)
                {
                    currentMode = (nMode & 1) == 0 ? BatteryTemporaryModeType.Normal : BatteryTemporaryModeType.Express;
                    if ((nMode & 2) != 0)
                        currentMode |= BatteryTemporaryModeType.Full;
                    if ((nMode & 4) != 0)
                        currentMode |= BatteryTemporaryModeType.Discharge;
                }
            }
            else
            {
                Logger.Log(Logger.LogSeverity.Error, "GetBatteryTemporaryMode retrieved unknown temporary mode {0}, return null instead", nMode);
                return null;
            }
            return currentMode;
        }

        public virtual BatteryMgmtResponse GetBatteryTemporaryMode()
        {
            BatteryMgmtResponse response = new BatteryMgmtResponse();

            // A code outside 0 to 7 leaves BatteryTemporaryMode null in the returned response.
            response.BatteryTemporaryMode = FillResponseWithCurrentTemporaryMode(IEF_USB_GetTmpBatteryMode());

            return response;
        }

        /// <summary>
        /// Creates the agent on the first call and logs that once; later calls return the same
        /// instance.
        /// </summary>
        public static BatteryAgent GetInstance()
        {
            if (g_batteryAgent == null)
            {
                g_batteryAgent = new BatteryAgent();
                Logger.Log(Logger.LogSeverity.Info, "BatteryAgent created");
            }

            return g_batteryAgent;
        }

        // Removes all characters outside the ASCII range.
        public static string ReplaceHexadecimalSymbols(string txt)
        {
            // The + makes each run of non-ASCII characters a single match, so "aéèb" becomes "ab";
            // a null txt makes Regex.Replace throw ArgumentNullException.
            string r = "[^\x00-\x7F]+";
            return Regex.Replace(txt, r, string.Empty, RegexOptions.Compiled);
        }

        /// <summary>
        /// Releases nothing here; virtual so a derived type can free its own resources when
        /// disposing is true.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }

        public void Dispose()
        {
            Dispose(true);
            // Tells the runtime to skip finalization for this object, since Dispose has already
            // run.
            GC.SuppressFinalize(this);
        }
    }
}
