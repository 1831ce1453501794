/*
 * Queue state as combinable bits: Offline is bit 1, Paused bit 30 and Error bit 31, which needs
 * the unsigned base type.
 */
using System;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Zendeno
{
    [Flags]
    [DataContract(Namespace = "http://www.nordeno.com/Print3D/2011/10")]
    public enum QueueStatus : uint
    {
        [EnumMember] None = 0,
        [EnumMember] Offline = 1 << 1,
        [EnumMember] Paused = 1 << 30,
        [XmlIgnore] Disconnected = Offline,
        [XmlIgnore] ErrorFlag = Error,
        [EnumMember] Error = 1u << 31
    }
}
