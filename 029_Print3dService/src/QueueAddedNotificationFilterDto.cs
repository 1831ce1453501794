/*
 * Subscription filter for queue-added notifications. It has no queue narrowing and two flags that
 * are not serialized when false.
 */
using System.Runtime.Serialization;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class QueueAddedNotificationFilterDto : NotificationFilterBaseDto
	{
		[DataMember( EmitDefaultValue = false )]
		public bool IncludeDto { get; set; }
		[DataMember( EmitDefaultValue = false )]
		public bool IncludeNonBrowsable { get; set; }
	}
}
