using System.Runtime.Serialization;


namespace Zendeno
{
    #region Enumerations

    [DataContract(Namespace = "http://www.nordeno.com/Print3D/2011/10")]
    public enum JobTaskType
    {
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
        Print
    }

    #endregion
}
