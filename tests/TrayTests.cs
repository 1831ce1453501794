using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Print3dService;
using Tray;
using Zendeno;
using Xunit;
using Configuration = Print3dService.Configuration;

namespace Print3d.Tests
{
    public class TrayTests
    {
        private sealed class Callback : IServiceCallbackContract
        {
            public void HandleNotifications(NotificationListDto notificationList) { }
        }

        private static int GetFreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        [Fact]
        public void NotificationListenerReportsACompletedJobOnce()
        {
            var bin = Path.GetDirectoryName(new Uri(typeof(Configuration).Assembly.CodeBase).LocalPath);
            var storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var configuration = new Configuration { ServicePort = GetFreePort(), FileTransferPort = GetFreePort(), StorageDirectory = storage, InstallationDirectory = bin, FlushToDisk = false };
            using (var launcher = new ServiceLauncher(configuration))
            {
                launcher.Start();
                var factory = Configuration.CreateServiceChannelFactory("localhost", configuration.ServicePort, new Callback());
                var service = factory.CreateChannel();
                var driverId = service.RegisterDriver(Path.Combine(bin, "SimulatedPrinter.xml"));
                var deviceId = service.RegisterDevice(new DeviceDto { Name = "Printer", ModelId = new Guid("2ec24c37-762f-4b5d-8858-ddced6c48901") });
                var queueId = service.RegisterQueue(new QueueCreationDto { Name = "Queue", DeviceId = deviceId, DriverIds = new[] { driverId } });
                factory.Abort();

                using (var listener = new NotificationListener("localhost", configuration.ServicePort))
                {
                    listener.ConnectAsync().Wait();
                    var file = Path.Combine(storage, "part.txt");
                    File.WriteAllText(file, "part");
                    var manager = new Manager("localhost", configuration.ServicePort);
                    var job = new Queue(manager, queueId).AddJob("Part");
                    job.Files = new[] { file };
                    job.Commit();

                    Assert.True(SpinWait.SpinUntil(() => listener.Notifications.Any(), TimeSpan.FromSeconds(60)));
                    var notification = listener.Notifications.Single();
                    Assert.Equal(NotificationSource.Queue, notification.Source);
                    Assert.Equal(NotificationType.Information, notification.Type);
                    Assert.Equal(job.Id, notification.JobId);
                    Assert.Equal("Queue", notification.QueueName);
                    manager.Disconnect();
                }
            }
            Directory.Delete(storage, true);
        }
    }
}
