/*
 * Notification payload that announces an added device by id, with its details optionally attached.
 */
using System;
using System.Runtime.Serialization;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class DeviceAddedNotificationDto : NotificationBaseDto
	{
		[DataMember]
		public System.Guid DeviceId { get; set; }
		/// <summary>
		/// Left out of the serialized message when null.
		/// </summary>
		[DataMember( EmitDefaultValue = false )]
		public DeviceDto Device { get; set; }
	}
}
