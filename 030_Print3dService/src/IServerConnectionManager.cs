/*
 * Opens a server connection for a queue with a notification handler, and disconnects it.
 */
namespace Print3dService
{
   internal interface IServerConnectionManager
   {
      IServerConnection Connect(Queue queue, IServerNotificationHandler notificationHandler);
      void              Disconnect(Queue queue);
   }
}
