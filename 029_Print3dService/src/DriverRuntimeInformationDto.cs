using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Represents the runtime information of a driver host.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [LocalUseOnly]
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class DriverRuntimeInformationDto
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the CLSID of the the driver of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(IsRequired = true)]
        public Guid ClassId { get; set; }

        /// <summary>
        ///   Gets or sets the CLSIDs of the optional interfaces of the driver of the
        ///   instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid[] ClassInterfaceIds { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether the driver of the
        ///   instance is enabled.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Boolean Enabled { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="DriverRuntimeInformationDto.ExcludedDriverIds" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid[] ExcludedDriverIds { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="DriverRuntimeInformationDto.ExcludedQueueIds" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid[] ExcludedQueueIds { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="DriverRuntimeInformationDto.UserDriverDll" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public String UserDriverDll { get; set; }

        #endregion
    }
}
