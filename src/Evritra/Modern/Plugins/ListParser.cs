using System.Collections.Generic;
using System.Xml.Serialization;

namespace Evritra.Modern.Plugins
{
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
        private List<Filter> m_filterList = null;
        private string m_parsedFeatureName;
            
        private ListParser()
        {
            m_filterList = null;
            m_parsedFeatureName = string.Empty;
        }

        private FeatureList GetFeatureList()
        {
            FeatureList list = new FeatureList();
            Feature feature = new Feature(){ Name = "ConservationMode" };
            Feature feature2 = new Feature() { Name = "QuickCharge" };

            Filter filter1 = new Filter() { BIOSVersion = "8HCN.*" };
            feature.Filters.Add(filter1);
            Filter filter2 = new Filter() { BIOSVersion = "7YCN.*" };
            feature.Filters.Add(filter2);
            Filter filter3 = new Filter() { BIOSVersion = "7WCN.*" };
            feature.Filters.Add(filter3);
            Filter filter4 = new Filter() { BIOSVersion = "8LCN.*" };
            feature.Filters.Add(filter4);
            Filter filter5 = new Filter() { BIOSVersion = "8VCN.*" };
            feature.Filters.Add(filter5);
            Filter filter6 = new Filter() { BIOSVersion = "6WCN.*" };
            feature.Filters.Add(filter6);
            Filter filter7 = new Filter() { BIOSVersion = "6VCN.*" };
            feature.Filters.Add(filter7);
            Filter filter8 = new Filter() { BIOSVersion = "3ECN.*" };
            feature.Filters.Add(filter8);
            Filter filter9 = new Filter() { BIOSVersion = "6UCN.*" };
            feature.Filters.Add(filter9);
            Filter filter10 = new Filter() { BIOSVersion = "6SCN.*" };
            feature.Filters.Add(filter10);
            Filter filter11 = new Filter() { BIOSVersion = "8GCN.*" };
            feature.Filters.Add(filter11);
            Filter filter12 = new Filter() { BIOSVersion = "8JCN.*" };
            feature.Filters.Add(filter12);
            Filter filter13 = new Filter() { BIOSVersion = "8MCN.*" };
            feature.Filters.Add(filter13);
            Filter filter14 = new Filter() { BIOSVersion = "8XCN.*" };
            feature.Filters.Add(filter14);
            Filter filter15 = new Filter() { BIOSVersion = "8YCN.*" };
            feature.Filters.Add(filter15);
            Filter filter16 = new Filter() { BIOSVersion = "9HCN.*" };
            feature.Filters.Add(filter16);
            Filter filter17 = new Filter() { BIOSVersion = "9PCN.*" };
            feature.Filters.Add(filter17);
            Filter filter18 = new Filter() { BIOSVersion = "9VCN.*" };
            feature.Filters.Add(filter18);
            Filter filter19 = new Filter() { BIOSVersion = "5HCN.*" };
            feature.Filters.Add(filter19);
            Filter filter20 = new Filter() { BIOSVersion = "4ZXN.*" };
            feature.Filters.Add(filter20);
            Filter filter21 = new Filter() { BIOSVersion = "4XCN.*" };
            feature.Filters.Add(filter21);
            

            Filter filter22 = new Filter() { MTM = "81AY.*" };
            feature2.Filters.Add(filter22);
            Filter filter23 = new Filter() { MTM = "81B0.*" };
            feature2.Filters.Add(filter23);
            Filter filter24 = new Filter() { MTM = "81B1.*" };
            feature2.Filters.Add(filter24);
            Filter filter25 = new Filter() { MTM = "81AW.*" };
            feature2.Filters.Add(filter25);
            Filter filter26 = new Filter() { MTM = "81AX.*" };
            feature2.Filters.Add(filter26);
            Filter filter27 = new Filter() { MTM = "81CJ.*" };
            feature2.Filters.Add(filter27);
            Filter filter28 = new Filter() { MTM = "81CK.*" };
            feature2.Filters.Add(filter28);
            Filter filter29 = new Filter() { MTM = "81CL.*" };
            feature2.Filters.Add(filter29);
            Filter filter30 = new Filter() { MTM = "81CM.*" };
            feature2.Filters.Add(filter30);
            Filter filter31 = new Filter() { MTM = "81NQ.*" };
            feature2.Filters.Add(filter31);

            list.Features.Add(feature);
            list.Features.Add(feature2);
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
                m_filterList = new List<Filter>();
                m_parsedFeatureName = featureName;
                Feature fe = null;

                // find featureName, if found then move out
                for (int index = 0; index < featureList.Features.Count; index++)
                {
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
