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
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class QueryDriverParameters : ControlServerParameters
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the set of drivers to query information for, or <code>null</code>
        ///   to query information for all manually-installed drivers.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid[] DriverIds { get; set; }

        /// <summary>
        ///   Gets or sets the queue to return supported driver information for (and
        ///   exclude information about unsupported/non-configured drivers), or
        ///   <see cref="Guid.Empty" /> to return information for all manually-installed drivers
        ///   regardless of whether they are actually /supported/configured.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid QueueId { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether to exclude drivers that
        ///   have been marked as misconfigured.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        [LocalUseOnly]
        public Boolean ExcludeMisconfigured { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether to request driver
        ///   information for all drivers as <see cref="QueryDriverResult.Drivers"/>.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Boolean IncludeDto { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether to request driver
        ///   capabilities for all drivers as <see cref="QueryDriverResult.DriverCapabilities"/>.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Boolean IncludeDriverCapabilities { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether to request the enablement
        ///   state of the implicit driver as <see cref="QueryDriverResult.FilterDriverEnabled"/>.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        [LocalUseOnly]
        public Boolean IncludeFilterDrivers { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether to request driver
        ///   runtime diagnostics information as <see cref="QueryDriverResult.RuntimeInformations"/>.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        [LocalUseOnly]
        public Boolean IncludeRuntimeInformation { get; set; }

        #endregion
    }
}
