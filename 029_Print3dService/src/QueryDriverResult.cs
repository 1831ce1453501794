using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Represents an out-of-band result of querying driver information.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class QueryDriverResult : ControlServerResult
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the <see cref="QueryDriverResult.Drivers" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public DriverDto[] Drivers { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="QueryDriverResult.DriverCapabilities" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public DriverCapabilitiesDto DriverCapabilities { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="QueryDriverResult.FilterDriverEnabled" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        [LocalUseOnly]
        public Boolean? FilterDriverEnabled { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="QueryDriverResult.RuntimeInformations" /> property of the
        ///   instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        [LocalUseOnly]
        public DriverRuntimeInformationDto[] RuntimeInformations { get; set; }

        #endregion
    }
}
