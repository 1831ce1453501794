/*
 * Maps the XML database of older build processors for XmlSerializer. The root holds one
 * OldBPDriver element per driver. Each has id and version attributes and child elements for
 * licenses, 3MF file data, GUI flags and processing data, which reuses ProcessingData of the 2016
 * schema.
 */
using System.Xml.Serialization;
using Nordeno.BuildProcessor.Schemas2016;

namespace Nordeno.BuildProcessor.ClientTools
{
    /// <summary>
    /// The database of older build processors (BPDatabase.xml): what each of them can do, for emulating their capabilities.
    /// </summary>
    [XmlRoot("OldBPDrivers")]
    public class OldBPDriversDataContainer
    {
        [XmlElement("OldBPDriver")]
        public OldBPDriverData[] OldBPDriverDataArray { get; set; }
    }

    public class OldBPDriverData
    {
        [XmlAttribute]
        public string DriverId { get; set; }

        [XmlAttribute]
        public string DriverVersion { get; set; }

        public OldBPLicenses Licenses { get; set; }

        public OldBPFormat3mfData Format3mfData { get; set; }

        public OldBPGuiData GuiData { get; set; }

        public ProcessingData ProcessingData { get; set; }
    }

    public class OldBPLicenses
    {
        [XmlAttribute]
        public int MainLicenseId { get; set; }

        /// <summary>
        /// Follows XmlSerializer's Specified pattern: MainLicenseId is written only when this is
        /// true, and after reading it tells whether the attribute was present, since a missing
        /// attribute leaves 0.
        /// </summary>
        [XmlIgnore]
        public bool MainLicenseIdSpecified { get; set; }

        [XmlElement("MachineLicense")]
        public OldBPMachineLicense[] MachineLicense { get; set; }
    }

    public class OldBPMachineLicense
    {
        [XmlAttribute]
        public string MachineId { get; set; }

        [XmlAttribute]
        public int LicenseId { get; set; }
    }

    public class OldBPFormat3mfData
    {
        [XmlAttribute]
        public bool Supported { get; set; }

        /// <summary>
        /// Unlike the 2016 schema type, each array item is a plain string, not an object with an Id
        /// attribute.
        /// </summary>
        [XmlArrayItem("ContentType")]
        public string[] ContentTypes { get; set; }

        [XmlArrayItem("Namespace")]
        public string[] Namespaces { get; set; }

        [XmlArrayItem("RelationType")]
        public string[] RelationTypes { get; set; }
    }

    public class OldBPGuiData
    {
        [XmlAttribute]
        public bool NonGenericProfiles { get; set; }

        [XmlAttribute]
        public bool NoDefaultProfiles { get; set; }
    }
}
