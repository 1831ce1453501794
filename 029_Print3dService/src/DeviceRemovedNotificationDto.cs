/*
 * Notification payload that names a removed device by its id.
 */
using System;
using System.Runtime.Serialization;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class DeviceRemovedNotificationDto : NotificationBaseDto
	{
		/// <summary>
		/// Always serialized, even when it is Guid.Empty.
		/// </summary>
		[DataMember]
		public System.Guid DeviceId { get; set; }
	}
}
