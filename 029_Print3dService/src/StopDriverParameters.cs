using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Represents a control parameter.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [LocalUseOnly]
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class StopDriverParameters : ControlServerParameters
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the <see cref="StopDriverParameters.DriverId" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid DriverId { get; set; }

        /// <summary>
        ///   Gets or sets the queue ID of queue-specific driver host to stop,
        ///   or <see cref="Guid.Empty" /> to stop the global driver host of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid QueueId { get; set; }

        #endregion
    }
}
