/*
 * Receives server notifications about queue updates, device state changes and jobs being added,
 * removed or updated, with one DTO type for each kind.
 */
namespace Print3dService
{
   internal interface IServerNotificationHandler
   {
      void QueueUpdated(QueueUpdatedNotificationDto dto);
      void DeviceStateChanged(DeviceStateChangedNotificationDto dto);
      void JobAdded(JobAddedNotificationDto dto);
      void JobRemoved(JobRemovedNotificationDto dto);
      void JobUpdated(JobUpdatedNotificationDto dto);
   }
}
