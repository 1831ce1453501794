#pragma warning disable 1591

namespace Nordeno.BuildProcessor.Schemas2016 {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016", IsNullable=false)]
    public partial class DriverCapabilities {
        
        /// <remarks/>
        public Capabilities Capabilities { get; set; }
        
        /// <remarks/>
        public DriverIssues DriverIssues { get; set; }
        
        /// <remarks/>
        public DriverCapabilitiesFileIO FileIO { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NonGenericProfiles { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoDefaultProfiles { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016", IsNullable=false)]
    public partial class DriverPrivateCapabilities : DriverCapabilities {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoSupportsAsSubcomponents { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SupportsToolpathGeneration { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class Capabilities {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Capability", typeof(Capability))]
        public object[] Items { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class Capability {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class DriverIssues {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("DriverIssue")]
        public DriverIssue[] DriverIssue { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class DriverIssue {
        
        /// <remarks/>
        public string Title { get; set; }
        
        /// <remarks/>
        public string Description { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DriverIssueId Id { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DriverIssueSeverity Severity { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class DriverCapabilitiesFileIO {
        
        /// <remarks/>
        public Format3mf Format3mf { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class Format3mf {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("ContentType", IsNullable=false)]
        public Format3mfContentType[] ContentTypes { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("Namespace", IsNullable=false)]
        public Format3mfNamespace[] Namespaces { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlArrayItemAttribute("RelationType", IsNullable=false)]
        public Format3mfRelationType[] RelationTypes { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Supported { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class Format3mfContentType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class Format3mfNamespace {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class Format3mfRelationType {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
    }
    
    /// <summary>
    /// The processing settings of a driver; its boolean members are the capabilities of the Capabilities element, with their default values.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class ProcessingData {
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoMeshSupport { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoStandaloneSupport { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SubcomponentProfileAssignment { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SupportsBeamLatticeCapModesButtAndSphere { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoSupportsAsSubcomponents { get; set; }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SupportsToolpathGeneration { get; set; }
    }
    
    #pragma warning restore 1591
}
