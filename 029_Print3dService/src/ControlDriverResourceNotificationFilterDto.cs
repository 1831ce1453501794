using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Represents an notification filter for driver resource status changes.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class ControlDriverResourceNotificationFilterDto : NotificationFilterBaseDto
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the <see cref="ControlDriverResourceNotificationFilterDto.RequestId" /> property of the
        ///   instance.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        [DataMember(IsRequired = true)]
        public Guid RequestId { get; set; }

        #endregion
    }
}
