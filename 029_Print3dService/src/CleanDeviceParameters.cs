using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Represents a request to remove spool files if a job is queued to be spooled.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class CleanDeviceParameters
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the <see cref="CleanDeviceParameters.QueueId" /> property
        ///   of the instance of the message.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(IsRequired = true)]
        public Guid QueueId { get; set; }

        /// <summary>
        ///   Gets or sets the optional set of identifiers of jobs to remove spool
        ///   files for of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid[] JobIds { get; set; }

        #endregion
    }
}
