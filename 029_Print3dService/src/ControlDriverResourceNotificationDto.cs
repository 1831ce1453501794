using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Provides for notifications of changes in the status of a driver resource.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [LocalUseOnly]
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class ControlDriverResourceNotificationDto : NotificationBaseDto
    {
        #region Properties

        /// <summary>
        ///   Gets or sets an identifier used to map notifications to requests
        ///   of the instance.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        [DataMember(IsRequired = true)]
        public Guid RequestId { get; set; }

        /// <summary>
        ///   Gets or sets the progress report of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(IsRequired = true)]
        public String Report { get; set; }

        #endregion
    }
}
