/*
 * Supplies the per-feature filter rules that IsInSupportedList checks. ListParser is a lazily
 * created singleton. Parse rebuilds a fixed FeatureList in code, finds the Feature with the
 * requested name and copies its filters into FilterList. It records that name in ParsedFeatureName
 * so callers can skip reparsing the same feature. FeatureList and Feature form an XML-serialisable
 * tree of Feature and Filter elements.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evritra.Modern.Plugins
{
    /// <summary>
    /// Root of the rule tree; Features serialises as repeated Feature child elements with no
    /// wrapper.
    /// </summary>
    [XmlType(TypeName = "FeatureList")]
    public sealed class FeatureList
    {
        private List<Feature> m_featureList;

        public FeatureList()
        {
            this.m_featureList = new List<Feature>();
        }

        [XmlElement("Feature")]
        public List<Feature> Features
        {
            get { return this.m_featureList; } set { this.m_featureList = value; }
        }
    }

    /// <summary>
    /// A Singleton that parses the filters of a supported feature
    /// </summary>
    public sealed class ListParser
    {      
        static ListParser s_listParser = null;
        /// <summary>
        /// Null until the first Parse, then replaced by a new list on every Parse.
        /// </summary>
        private List<Filter> m_filterList = null;
        /// <summary>
        /// Starts empty rather than null so Equals can be called on it before any Parse.
        /// </summary>
        private string m_parsedFeatureName;
            
        private ListParser()
        {
            m_filterList = null;
            m_parsedFeatureName = string.Empty;
        }

        /// <summary>
        /// Builds a fresh tree on each call. ConservationMode filters check only BIOSVersion and
        /// QuickCharge filters check only MTM, each a literal prefix followed by .*. None sets
        /// Value, so each keeps its false default. The names given here must equal exactly what
        /// callers pass to Parse.
        /// </summary>
        private FeatureList GetFeatureList()
        {
            FeatureList list = new FeatureList();
            Feature conservationFeature = new Feature(){ Name = "ConservationMode" };
            Feature quickChargeFeature = new Feature() { Name = "QuickCharge" };

            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "8HCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "7YCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "7WCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "8LCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "8VCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "6WCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "6VCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "3ECN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "6UCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "6SCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "8GCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "8JCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "8MCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "8XCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "8YCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "9HCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "9PCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "9VCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "5HCN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "4ZXN.*" });
            conservationFeature.Filters.Add(new Filter() { BIOSVersion = "4XCN.*" });
            

            quickChargeFeature.Filters.Add(new Filter() { MTM = "81AY.*" });
            quickChargeFeature.Filters.Add(new Filter() { MTM = "81B0.*" });
            quickChargeFeature.Filters.Add(new Filter() { MTM = "81B1.*" });
            quickChargeFeature.Filters.Add(new Filter() { MTM = "81AW.*" });
            quickChargeFeature.Filters.Add(new Filter() { MTM = "81AX.*" });
            quickChargeFeature.Filters.Add(new Filter() { MTM = "81CJ.*" });
            quickChargeFeature.Filters.Add(new Filter() { MTM = "81CK.*" });
            quickChargeFeature.Filters.Add(new Filter() { MTM = "81CL.*" });
            quickChargeFeature.Filters.Add(new Filter() { MTM = "81CM.*" });
            quickChargeFeature.Filters.Add(new Filter() { MTM = "81NQ.*" });

            // The order of Features only matters if two share a name, since Parse takes the first.
            list.Features.Add(conservationFeature);
            list.Features.Add(quickChargeFeature);
            return list;
        }

        /// <summary>
        /// Loads the filters of the given feature into FilterList
        /// </summary>
        /// <param name="featureName">Name of the feature to look up</param>
        public void Parse(string featureName)
        {
            FeatureList featureList = GetFeatureList();

            if (featureList != null )
            {
                // The name is recorded and FilterList reset before the search, so an unknown name
                // such as "Foo" leaves an empty FilterList, which IsInSupportedList treats as no
                // restriction and answers true.
                m_filterList = new List<Filter>();
                m_parsedFeatureName = featureName;
                Feature fe = null;

                // find featureName, if found then move out
                for (int index = 0; index < featureList.Features.Count; index++)
                {
                    // Ordinal, case-sensitive comparison: "conservationmode" would not find
                    // ConservationMode.
                    if (featureList.Features[index].Name == featureName)
                    {
                        fe = featureList.Features[index];
                        break;  // found name, jump out of the loop
                    }
                }

                if (fe == null) // cannot find feature, return directly
                {
                    return;
                }

                // retrieve Filter and save to m_filterList
                foreach (Filter item in fe.Filters)
                {
                    this.m_filterList.Add(item);
                }                
            }
        }

        /// <summary>
        /// Access FilterList
        /// </summary>
        public List<Filter> FilterList 
        {
            get
            {
                return m_filterList;
            }
            // Setting FilterList or ParsedFeatureName directly changes what IsInSupportedList uses
            // without a Parse; setting the name alone makes it skip reparsing for that name.
            set
            {
                m_filterList = value;
            }
        }
        /// <summary>
        /// Name of the feature that was parsed last
        /// </summary>
        public string ParsedFeatureName
        {
            get
            {
                return m_parsedFeatureName;
            }
            set
            {
                m_parsedFeatureName = value;
            }
        }

        /// <summary>
        /// Creates the parser on the first call; the state from the last Parse is shared by every
        /// caller.
        /// </summary>
        public static ListParser GetInstance()
        {
            if (s_listParser == null)
            {
                s_listParser = new ListParser();
            }
            return s_listParser;
        }
    }
}
