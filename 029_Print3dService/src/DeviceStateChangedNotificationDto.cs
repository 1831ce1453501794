/*
 * Notification payload that reports a device's new state, together with the device id and a queue
 * id.
 */
using System;
using System.Runtime.Serialization;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class DeviceStateChangedNotificationDto : NotificationBaseDto
	{
		[DataMember]
		public Guid DeviceId { get; set; }
		[DataMember]
		public Guid QueueId { get; set; }
		[DataMember]
		public DeviceStateDto DeviceState { get; set; }
	}
}
