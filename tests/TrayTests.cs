/*
 * Starts the service in-process together with a notification listener on its port, then registers
 * a device and a queue over a service channel. The test checks that the listener receives exactly
 * one information notification, from the manager, naming the new printer. Both objects are
 * disposed by their using blocks before the storage directory is deleted.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Print3dService;
using Tray;
using Xunit;
using Configuration = Print3dService.Configuration;

namespace Print3d.Tests
{
    public class TrayTests
    {
        [Fact]
        public void NotificationListenerReportsAnAddedPrinterOnce()
        {
            var storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var configuration = new Configuration { ServicePort = DriverHost.Configuration.Service.GetFreePort(), FileTransferPort = DriverHost.Configuration.Service.GetFreePort(), StorageDirectory = storage, FlushToDisk = false };
            using (var launcher = new ServiceLauncher(configuration))
            using (var listener = new NotificationListener("localhost", configuration.ServicePort))
            {
                launcher.Start();
                // The connect is awaited before anything is registered, so the queue is added
                // while the listener is already connected.
                listener.ConnectAsync().Wait();
                var factory = Configuration.CreateServiceChannelFactory("localhost", configuration.ServicePort, NullServiceCallbackChannel.Singleton);
                var service = factory.CreateChannel();
                var deviceId = service.RegisterDevice(new DeviceDto { Name = "Printer", ModelId = Guid.NewGuid() });
                // The queue has no drivers and the device a random model id; only the added queue
                // is checked for.
                var queueId = service.RegisterQueue(new QueueCreationDto { Name = "Queue", DeviceId = deviceId });
                factory.Abort();

                Assert.True(SpinWait.SpinUntil(() => listener.Notifications.Any(), TimeSpan.FromSeconds(30)));
                // Single requires exactly one notification to be present once the first has
                // arrived.
                var notification = listener.Notifications.Single();
                Assert.Equal(NotificationSource.Manager, notification.Source);
                Assert.Equal(NotificationType.Information, notification.Type);
                Assert.Equal(queueId, notification.QueueId);
                Assert.Equal("The printer Queue was added.", notification.Message);
            }
            // This runs after both using blocks have disposed the listener and the service.
            Directory.Delete(storage, true);
        }
    }
}
