#pragma warning disable 1591

namespace Nordeno.BuildProcessor.Schemas2016 {
    using System.Xml.Serialization;


    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016", IsNullable=false)]
    public partial class DriverCapabilities {
        /// <summary>
        /// Each element property is left null when its element is absent on reading, and a null one
        /// is not written.
        /// </summary>
        public Capabilities Capabilities { get; set; }
        public DriverIssues DriverIssues { get; set; }
        public DriverCapabilitiesFileIO FileIO { get; set; }
        /// <summary>
        /// Bool attributes read as false when absent; with no Specified member, false is still
        /// written out.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NonGenericProfiles { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoDefaultProfiles { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016", IsNullable=false)]
    public partial class DriverPrivateCapabilities : DriverCapabilities {
        /// <summary>
        /// Carries all inherited elements and attributes plus these two flags, serialized under its
        /// own root element.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoSupportsAsSubcomponents { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SupportsToolpathGeneration { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class Capabilities {
        /// <summary>
        /// Typed object[], but only Capability elements map to it, so each item is a Capability and
        /// readers cast it.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("Capability", typeof(Capability))]
        public object[] Items { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class Capability {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
        /// <summary>
        /// Kept as a string; no conversion to bool or number happens here.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Value { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class DriverIssues {
        /// <summary>
        /// The DriverIssue elements repeat directly inside DriverIssues, with no extra wrapper
        /// element.
        /// </summary>
        [System.Xml.Serialization.XmlElementAttribute("DriverIssue")]
        public DriverIssue[] DriverIssue { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class DriverIssue {
        public string Title { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// Enum attributes map by member name; a name the enum lacks makes deserialization fail.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DriverIssueId Id { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public DriverIssueSeverity Severity { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class DriverCapabilitiesFileIO {
        public Format3mf Format3mf { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class Format3mf {
        /// <summary>
        /// Each array has a wrapper element holding ContentType items, each carrying its value in
        /// an Id attribute; null entries are not written as nil.
        /// </summary>
        [System.Xml.Serialization.XmlArrayItemAttribute("ContentType", IsNullable=false)]
        public Format3mfContentType[] ContentTypes { get; set; }
        [System.Xml.Serialization.XmlArrayItemAttribute("Namespace", IsNullable=false)]
        public Format3mfNamespace[] Namespaces { get; set; }
        [System.Xml.Serialization.XmlArrayItemAttribute("RelationType", IsNullable=false)]
        public Format3mfRelationType[] RelationTypes { get; set; }
        /// <summary>
        /// Reads as false when the attribute is absent.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool Supported { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class Format3mfContentType {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class Format3mfNamespace {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class Format3mfRelationType {
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Id { get; set; }
    }
    
    /// <summary>
    /// The processing settings of a driver; its boolean members are the capabilities of the Capabilities element, with their default values.
    /// </summary>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.nordeno.com/BuildProcessor/2016")]
    public partial class ProcessingData {
        /// <summary>
        /// Each flag is an attribute that reads as false when absent, so a document names only the
        /// flags that are true.
        /// </summary>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoMeshSupport { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoStandaloneSupport { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SubcomponentProfileAssignment { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SupportsBeamLatticeCapModesButtAndSphere { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool NoSupportsAsSubcomponents { get; set; }
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public bool SupportsToolpathGeneration { get; set; }
    }
    
    #pragma warning restore 1591
}
