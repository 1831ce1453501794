using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Nordeno.Security;

namespace Print3dService
{
    /// <summary>
    ///   Represents a physical device.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class DeviceDto
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the name of the device of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        [InsecureString]
        public String Name { get; set; }

        /// <summary>
        ///   Gets or sets the identifier of the model of the device.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        public Guid ModelId { get; set; }

        #endregion
    }
}
