/*
 * Declares the XML serialization shape of the meter definitions and meter values used inside a
 * log. The count attributes are plain strings and are never checked against the arrays.
 */
using System.Xml.Serialization;

namespace Print3d.Schemas
{
    /// <summary>
    /// The meters (sensors) a log reports values of.
    /// </summary>
    public sealed class MeterDefinitions
    {
        [XmlAttribute]
        public string count { get; set; }

        /// <summary>
        /// XmlElement makes each meter a repeated Meter element, with no wrapping array element.
        /// </summary>
        [XmlElement]
        public MeterDefinition[] Meter { get; set; }
    }

    public sealed class MeterDefinition
    {
        [XmlAttribute]
        public string id { get; set; }

        [XmlAttribute]
        public string name { get; set; }

        [XmlAttribute]
        public MeterType type { get; set; }
    }

    public enum MeterType
    {
        /// <summary>
        /// The @ lets the keyword serve as the member name, so the serialized value is "string".
        /// </summary>
        @string,
    }

    public sealed class MeterValues
    {
        [XmlAttribute]
        public string count { get; set; }

        [XmlElement]
        public MeterValuesValue[] Value { get; set; }
    }

    public sealed class MeterValuesValue
    {
        /// <summary>Gets or sets the id of the meter.</summary>
        [XmlAttribute]
        public string meter { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
