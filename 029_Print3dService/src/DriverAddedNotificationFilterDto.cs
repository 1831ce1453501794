/*
 * Subscription filter for driver-added notifications, carrying only the IncludeDto flag.
 */
using System.Runtime.Serialization;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class DriverAddedNotificationFilterDto : NotificationFilterBaseDto
	{
		/// <summary>
		/// Not written when false.
		/// </summary>
		[DataMember( EmitDefaultValue = false )]
		public bool IncludeDto { get; set; }
	}
}
