/*
 * Enumerates the kinds of job task. The XmlIgnore members below are aliases that share the values
 * of the EnumMember entries.
 */
using System.Runtime.Serialization;
using System.Xml.Serialization;


namespace Zendeno
{
    #region Enumerations

    [DataContract(Namespace = "http://www.nordeno.com/Print3D/2011/10")]
    public enum JobTaskType
    {
        /// <summary>
        /// None has no EnumMember, so it is outside the data contract, though it is still this
        /// enum's default value 0.
        /// </summary>
        None,

        [EnumMember]
        Transfer,

        [EnumMember]
        Process,

        [EnumMember]
        TransferBack,

        [EnumMember]
        Upload,

        [EnumMember]
        Print,

        [EnumMember]
        MachineModelTransfer,

        [EnumMember]
        Heat,

        [EnumMember]
        Scan,

        // Other names of the tasks above.
        [XmlIgnore] Transferring = Transfer,
        [XmlIgnore] TransferInput = Transfer,
        [XmlIgnore] Preprocess = Process,
        [XmlIgnore] Processing = Process,
        [XmlIgnore] TransferBackOutput = TransferBack,
        [XmlIgnore] UploadFiles = Upload,
        [XmlIgnore] Build = Print,
        [XmlIgnore] PrintJob = Print,
        [XmlIgnore] Printing = Print
    }

    #endregion
}
