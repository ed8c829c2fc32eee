/*
 * Holds the filter list for one feature at a time, built from a fixed list in code rather than
 * read from a file. GetInstance lazily creates a single shared parser. Parse looks up the named
 * feature, copies its filters into FilterList and records the name in ParsedFeatureName.
 * BatteryAgent.IsInSupportedList compares ParsedFeatureName with the requested name and calls
 * Parse only when it differs, so FilterList always belongs to the last name parsed.
 */
using System;
using System.Collections.Generic;
using Evritra.VantageService.Utilities.LogUtil;
using Evritra.VantageService.Utilities.DeviceInformation.Smbios;


namespace IdeaNotebookAddin
{
    public sealed class ListParser
    {
        /// <summary>
        /// Null until the first Parse; after that, each Parse replaces it with a new list.
        /// </summary>
        private List<Filter> m_lstFilter;
        /// <summary>
        /// Starts as the empty string, so the first request for any non-empty feature name triggers
        /// a parse.
        /// </summary>
        private string m_currentFeatureName;

        private static ListParser s_listParser = null;
        public List<Filter> FilterList
        {
            get { return this.m_lstFilter;  }
            set { this.m_lstFilter = value; }
        }

        public string ParsedFeatureName
        {
            get { return m_currentFeatureName;  }
            set { this.m_currentFeatureName = value; }
        }

        /// <summary>
        /// Creates the parser on the first call; every later call returns the same object and
        /// therefore the same parsed state.
        /// </summary>
        public static ListParser GetInstance()
        {
            if (null == s_listParser)
            {
                 s_listParser = new ListParser();
            }

            return s_listParser;
        }

        private ListParser()
        {
            this.m_lstFilter = null;
            this.m_currentFeatureName = string.Empty;
        }
        
        /// <summary>
        /// Builds a fresh set of objects on every call. ConservationMode filters test only
        /// BIOSVersion, and QuickCharge filters test only MTM, each with a pattern ending in '.*'.
        /// The order in which filters are added is the order IsInSupportedList tries them.
        /// </summary>
        private FeatureList GetFeatureList()
        {
            // Conservation Mode Feature
            Filter conserveWMIFilter;
            Feature conserveFea = new Feature();
            conserveFea.Name    = "ConservationMode";
            
            conserveWMIFilter = new Filter();
            // Matching is unanchored and lowercased, so this pattern accepts any BIOS version that
            // contains 8HCN in any case, not only versions that start with it.
            conserveWMIFilter.BIOSVersion = "8HCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "7YCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "7WCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "8LCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "8VCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "6WCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "6VCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "3ECN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "6UCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "6SCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "8GCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "8JCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "8MCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "8XCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "8YCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "9HCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "9PCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "9VCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "5HCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "4ZXN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            conserveWMIFilter = new Filter();
            conserveWMIFilter.BIOSVersion = "4XCN.*";
            conserveFea.Filters.Add(conserveWMIFilter);

            // Quick Charge Feature
            Filter quickChargeWMIFilter;
            // QuickCharge support is keyed on MTM, with the same case-insensitive, unanchored
            // matching as the BIOS patterns above.
            Feature batteryQuickChargeFea = new Feature();
            batteryQuickChargeFea.Name = "QuickCharge";

            quickChargeWMIFilter = new Filter();
            quickChargeWMIFilter.MTM = "81AY.*";
            batteryQuickChargeFea.Filters.Add(quickChargeWMIFilter);

            quickChargeWMIFilter = new Filter();
            quickChargeWMIFilter.MTM = "81B0.*";
            batteryQuickChargeFea.Filters.Add(quickChargeWMIFilter);

            quickChargeWMIFilter = new Filter();
            quickChargeWMIFilter.MTM = "81B1.*";
            batteryQuickChargeFea.Filters.Add(quickChargeWMIFilter);

            quickChargeWMIFilter = new Filter();
            quickChargeWMIFilter.MTM = "81AW.*";
            batteryQuickChargeFea.Filters.Add(quickChargeWMIFilter);

            quickChargeWMIFilter = new Filter();
            quickChargeWMIFilter.MTM = "81AX.*";
            batteryQuickChargeFea.Filters.Add(quickChargeWMIFilter);

            quickChargeWMIFilter = new Filter();
            quickChargeWMIFilter.MTM = "81CJ.*";
            batteryQuickChargeFea.Filters.Add(quickChargeWMIFilter);

            quickChargeWMIFilter = new Filter();
            quickChargeWMIFilter.MTM = "81CK.*";
            batteryQuickChargeFea.Filters.Add(quickChargeWMIFilter);

            quickChargeWMIFilter = new Filter();
            quickChargeWMIFilter.MTM = "81CL.*";
            batteryQuickChargeFea.Filters.Add(quickChargeWMIFilter);

            quickChargeWMIFilter = new Filter();
            quickChargeWMIFilter.MTM = "81CM.*";
            batteryQuickChargeFea.Filters.Add(quickChargeWMIFilter);

            quickChargeWMIFilter = new Filter();
            quickChargeWMIFilter.MTM = "81NQ.*";
            batteryQuickChargeFea.Filters.Add(quickChargeWMIFilter);

            // Conservation mode is listed first, but lookup is by name, so the order of features
            // does not change the result.
            FeatureList ftList = new FeatureList();
            ftList.Features.Add(conserveFea);
            ftList.Features.Add(batteryQuickChargeFea);

            return ftList;
        }

        /// <summary>
        /// Records the name even when no feature has it, which leaves FilterList empty and makes
        /// IsInSupportedList return true. Names are compared with ==, so case must match exactly,
        /// and a null name also yields an empty list.
        /// </summary>
        public void Parse(String featureName)
        {
            FeatureList lstFeature = GetFeatureList();
            if (lstFeature != null)
            {
                // A new list is made on each call, so a list taken earlier from FilterList keeps
                // the old filters.
                this.m_lstFilter = new List<Filter>();
                this.m_currentFeatureName = featureName;
                foreach (Feature fea in lstFeature.Features)
                {
                    if (fea.Name == featureName)
                    {
                        foreach (Filter filter in fea.Filters)
                        {
                            this.m_lstFilter.Add(filter);
                        }
                        // Stops at the first feature with the name, so a later feature with the
                        // same name would be ignored.
                        break;
                    }
                }
            }
        }
    }
}
