/*
 * Describes what a driver supports through a print mode and three boolean capability flags.
 */
using System.Runtime.Serialization;

namespace Print3dService
{
    [DataContract(Namespace = ServiceComponentNames.Namespace)]
    public sealed class DriverCapabilitiesDto
    {
        /// <summary>
        /// Every member here is dropped from the serialized form at its default value (false, or
        /// the enum's zero value), so absent elements read back as those defaults.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DriverPrintMode PrintMode { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool CanUploadOnly { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool NoUpload { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool CanGetPrintDetails { get; set; }
    }
}
