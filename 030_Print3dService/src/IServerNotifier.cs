/*
 * Publishes change notifications for devices, drivers, jobs and queues, with QueueNotification as
 * a general entry point that takes any INotification. Job updates also take the previous job
 * status, and device state changes are reported per queue with a DTO.
 */
namespace Print3dService
{
   internal interface IServerNotifier
   {
      void QueueNotification(INotification notification);

      void NotifyDeviceAdded(Device device);

      void NotifyDeviceRemoved(Device device);

      void NotifyDeviceUpdated(Device device);

      void NotifyDriverAdded(Driver driver);

      void NotifyDriverRemoved(Driver driver);

      void NotifyDriverUpdated(Driver driver);

      void NotifyJobAdded(Job job);
      
      void NotifyJobRemoved(Job job);

      void NotifyJobUpdated(Job job, Zendeno.JobStatus oldJobStatus);

      void NotifyQueueAdded(Queue queue);

      void NotifyQueueRemoved(Queue queue);

      void NotifyQueueUpdated(Queue queue);

      void NotifyDeviceStateChanged(Queue queue, DeviceStateDto deviceState);
   }
}
