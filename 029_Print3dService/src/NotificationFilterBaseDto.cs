/*
 * Abstract, memberless base for the notification subscription filters, which lets filters of
 * different kinds share one array type.
 */
using System.Runtime.Serialization;

namespace Print3dService
{
	/// <summary>
	/// Each KnownType entry lets the DataContractSerializer accept that subclass where this base
	/// type is declared. A new filter class needs its own entry here, or it cannot be deserialized
	/// through NotificationFilterBaseDto.
	/// </summary>
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	[KnownType( typeof( ControlDriverResourceNotificationFilterDto ) )]
	[KnownType( typeof( DeviceAddedNotificationFilterDto ) )]
	[KnownType( typeof( DeviceRemovedNotificationFilterDto ) )]
	[KnownType( typeof( DeviceStateChangedNotificationFilterDto ) )]
	[KnownType( typeof( DeviceUpdatedNotificationFilterDto ) )]
	[KnownType( typeof( DriverAddedNotificationFilterDto ) )]
	[KnownType( typeof( DriverRemovedNotificationFilterDto ) )]
	[KnownType( typeof( DriverUpdatedNotificationFilterDto ) )]
	[KnownType( typeof( JobAddedNotificationFilterDto ) )]
	[KnownType( typeof( JobRemovedNotificationFilterDto ) )]
	[KnownType( typeof( JobUpdatedNotificationFilterDto ) )]
	[KnownType( typeof( QueueAddedNotificationFilterDto ) )]
	[KnownType( typeof( QueueRemovedNotificationFilterDto ) )]
	[KnownType( typeof( QueueUpdatedNotificationFilterDto ) )]
	public abstract class NotificationFilterBaseDto
	{
	}
}
