using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Zendeno;

namespace Print3dService
{
    /// <summary>
    ///   Represents the state of a print queue.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class DeviceStateDto
    {
        #region Properties

        /// <summary>
        ///   Gets the timestamp of the status information of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        public DateTime Timestamp { get; set; }

        /// <summary>
        ///   Gets the order of the state of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        public UInt32 Order { get; set; }

        /// <summary>
        ///   Gets the status of the device or printer of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        public DeviceStatus Status { get; set; }

        /// <summary>
        ///   Gets a description of the operational state of the queue of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        public String Description { get; set; }

        /// <summary>
        ///   Gets the identifier of the job currently being printed of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid LoadedJobId { get; set; }

        /// <summary>
        ///   Gets the description of the printer-specific manual action that must be
        ///   carried out, or <code>null</code> if no manual interaction is required
        ///   at this time.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        public String Report { get; set; }

        #endregion

    }
}
