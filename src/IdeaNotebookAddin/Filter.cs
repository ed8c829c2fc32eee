/*
 * Defines the XML-serializable shape of the feature support lists: a FeatureList holds Features,
 * and each Feature has a name and an ordered list of Filters. A Filter's attributes are matching
 * criteria against machine data, and its text content is the bool result for a match. ListParser
 * builds these objects in code, and BatteryAgent.IsInSupportedList evaluates them.
 */
using System.Collections.Generic;
using System.Xml.Serialization;


namespace IdeaNotebookAddin
{
    [XmlType(TypeName = "Filter")]
    public sealed class Filter
    {
        private string m_brand;
        /// <summary>
        /// Brand, subbrand and enclosureType are compared as whole strings ignoring case. Leaving
        /// any criterion null or empty means it is not checked.
        /// </summary>
        [XmlAttribute("brand")]
        public string Brand
        {
            get { return this.m_brand;  }
            set { this.m_brand = value;  }
        }

        private string m_subBrand;
        [XmlAttribute("subbrand")]
        public string SubBrand
        {
            get { return this.m_subBrand;  }
            set { this.m_subBrand = value; }
        }

        private string m_enclosureType;
        [XmlAttribute("enclosureType")]
        public string EnclosureType
        {
            get { return this.m_enclosureType; }
            set { this.m_enclosureType = value; }
        }

        private string m_family;
        /// <summary>
        /// Family, biosVersion, biosDate, MTM and SKU hold regular expressions that
        /// IsInSupportedList lowercases and matches without anchors.
        /// </summary>
        [XmlAttribute("family")]
        public string Family
        {
            get { return this.m_family; }
            set { this.m_family = value; }
        }
        
        private string m_BIOSVersion;
        [XmlAttribute("biosVersion")]
        public string BIOSVersion
        {
            get { return this.m_BIOSVersion; }
            set { this.m_BIOSVersion = value; }
        }

        private string m_BIOSDate;
        [XmlAttribute("biosDate")]
        public string BIOSDate
        {
            get { return this.m_BIOSDate; }
            set { this.m_BIOSDate = value; }
        }

        private string m_MTM;
        [XmlAttribute("MTM")]        
        public string MTM
        {
            get { return this.m_MTM; }
            set { this.m_MTM = value; }
        }

        private string m_SKU;
        [XmlAttribute("SKU")]
        public string SKU
        {
            get { return this.m_SKU; }
            set { this.m_SKU = value; }
        }

        private bool m_value;
        /// <summary>
        /// Serialized as the element's text, so &lt;Filter ...&gt;true&lt;/Filter&gt; sets this to
        /// true.
        /// </summary>
        [XmlText]
        public bool Value
        {
            get { return this.m_value; }
            set { this.m_value = value; }
        }

        public Filter()
        {
            // Defaults to false when no value is given.
            m_value = false;
        }
    }

    [XmlType(TypeName = "Feature")]
    public sealed class Feature
    {
        private string m_featureName;
        private List<Filter> m_lstFilter;

        [XmlAttribute("name")]
        public string Name
        {
            get { return this.m_featureName; }
            set { this.m_featureName = value; }
        }
        /// <summary>
        /// Because XmlElement is on the list, each Filter is written as a direct &lt;Filter&gt;
        /// child of &lt;Feature&gt;, with no wrapping element.
        /// </summary>
        [XmlElement("Filter")]
        public List<Filter> Filters
        {
            get { return this.m_lstFilter; }
            set { this.m_lstFilter = value; }
        }

        public Feature()
        {
            // Starts as an empty list so filters can be added at once; ListParser.GetFeatureList
            // calls Filters.Add with no null check.
            m_lstFilter = new List<Filter>();
        }
    }

    [XmlType(TypeName = "FeatureList")]
    public sealed class FeatureList
    {

        private List<Feature> m_lstFeature;

        [XmlElement("Feature")]
        public List<Feature> Features
        {
            get { return this.m_lstFeature; }
            set { this.m_lstFeature = value; }
        }

        public FeatureList()
        {
            // Starts empty for the same reason, so Features.Add works on a new instance.
            m_lstFeature = new List<Feature>();
        }
    }
}
