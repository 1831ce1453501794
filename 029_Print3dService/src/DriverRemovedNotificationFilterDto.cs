/*
 * Subscription filter for driver-removed notifications, optionally narrowed to one driver.
 */
using System;
using System.Runtime.Serialization;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class DriverRemovedNotificationFilterDto : NotificationFilterBaseDto
	{
		[DataMember]
		public Guid DriverId { get; set; }

		/// <summary>
		/// An empty DriverId matches any driver; otherwise MatchesDriver needs an exact id match.
		/// </summary>
		public bool AnyDriver { get { return this.DriverId == Guid.Empty; } }
		public bool MatchesDriver( Guid driverId ) { return this.AnyDriver || this.DriverId == driverId; }
	}
}
