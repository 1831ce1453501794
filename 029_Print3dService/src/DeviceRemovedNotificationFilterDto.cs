/*
 * Subscription filter for device-removed notifications, optionally narrowed to a single device.
 */
using System;
using System.Runtime.Serialization;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class DeviceRemovedNotificationFilterDto : NotificationFilterBaseDto
	{
		[DataMember]
		public Guid DeviceId { get; set; }

		/// <summary>
		/// Guid.Empty acts as the wildcard: an unset DeviceId makes MatchesDevice return true for
		/// any id.
		/// </summary>
		public bool AnyDevice { get { return this.DeviceId == Guid.Empty; } }
		public bool MatchesDevice( Guid deviceId ) { return this.AnyDevice || this.DeviceId == deviceId; }
	}
}
