/*
 * Defines the WCF data contracts for device state messages and typed driver faults. Each fault
 * class carries its own Action constant, which ServiceContract.cs uses in its FaultContract
 * attributes.
 */
using DriverWrapperContracts;
using Nordeno.Security;
using System;
using System.Runtime.Serialization;

namespace DriverHost
{
    [DataContract]
    public sealed class DeviceStateDto
    {
        /// <summary>
        /// IsRequired means deserialization fails when a message lacks the element, so all three
        /// members must be sent.
        /// </summary>
        [DataMember(IsRequired = true)]
        public DateTime Timestamp { get; set; }

        [DataMember(IsRequired = true)]
        public uint Order { get; set; }

        [DataMember(IsRequired = true)]
        [InsecureString]
        public string XmlReport { get; set; }
    }
}

namespace DriverHost
{
    [DataContract]
    public class DriverFaultContract
    {
        /// <summary>
        /// Each derived fault appends its own name to this prefix, giving each fault a distinct
        /// action.
        /// </summary>
        protected const string ActionPrefix = "http://www.nordeno.com/DriverHostService/";
        public const string Action = ActionPrefix + "DriverFaultContract";
    }
}

namespace DriverHost
{
    [DataContract]
    public sealed class NotSupportedOperationFaultContract : DriverFaultContract
    {
        /// <summary>
        /// The new modifier hides the base constant, so both Action values stay separately usable.
        /// </summary>
        public new const string Action = ActionPrefix + "NotSupportedOperationFaultContract";
    }
}

namespace DriverHost
{
    [DataContract]
    public sealed class TimeoutFaultContract : DriverFaultContract
    {
        public new const string Action = ActionPrefix + "TimeoutFaultContract";
    }
}
