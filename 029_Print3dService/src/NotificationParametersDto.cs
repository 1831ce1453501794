/*
 * Subscription request holding a mixed array of filters, each element a concrete
 * NotificationFilterBaseDto subclass.
 */
using System.Runtime.Serialization;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class NotificationParametersDto
    {
		[DataMember]
		public NotificationFilterBaseDto[] Filters { get; set; }
	}
}
