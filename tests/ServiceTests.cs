/*
 * Starts the print service in this process, talks to it over a duplex channel, and checks its
 * information, device and queue registration, the queue-added notification and the fault for an
 * unknown queue. A second launcher on the same ports and storage then shows the queue survives a
 * restart.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using Print3dService;
using Xunit;

namespace Print3d.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Callbacks run concurrently and aren't marshalled to a synchronization context, so
        /// notifications can arrive while the test thread blocks in TryTake.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        private sealed class Callback : IServiceCallbackContract
        {
            /// <summary>
            /// The blocking collection lets the test wait for a notification list with a timeout.
            /// </summary>
            public BlockingCollection<NotificationListDto> Lists { get; } = new BlockingCollection<NotificationListDto>();

            public void HandleNotifications(NotificationListDto notificationList) => Lists.Add(notificationList);
        }

        [Fact]
        public void ServesQueuesNotifiesAndKeepsThemOverRestart()
        {
            var storage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var configuration = new Configuration { ServicePort = DriverHost.Configuration.Service.GetFreePort(), FileTransferPort = DriverHost.Configuration.Service.GetFreePort(), StorageDirectory = storage, FlushToDisk = false };
            var callback = new Callback();
            Guid queueId;
            using (var launcher = new ServiceLauncher(configuration))
            {
                launcher.Start();
                var factory = Configuration.CreateServiceChannelFactory("localhost", configuration.ServicePort, callback);
                var service = factory.CreateChannel();

                var information = service.GetServiceInformation();
                Assert.Equal(configuration.FileTransferPort, information.FileTransferPort);
                Assert.Equal(configuration.MachineId, information.MachineId);

                // Only a QueueAdded filter with IncludeDto is set, before the queue is registered,
                // so the first list holds the one notification with the queue's data.
                service.SetNotificationParameters(new NotificationParametersDto { Filters = new NotificationFilterBaseDto[] { new QueueAddedNotificationFilterDto { IncludeDto = true } } });
                var deviceId = service.RegisterDevice(new DeviceDto { Name = "Printer", ModelId = Guid.NewGuid() });
                queueId = service.RegisterQueue(new QueueCreationDto { DeviceId = deviceId, Name = "Queue", Location = "Lab" });

                Assert.Equal("Printer", service.GetDevice(deviceId).Name);
                var queue = service.GetQueue(queueId);
                Assert.Equal("Lab", queue.Location);
                Assert.Equal(deviceId, queue.DeviceId);

                Assert.True(callback.Lists.TryTake(out var list, TimeSpan.FromSeconds(30)));
                // The first list delivered on this channel carries index 0.
                Assert.Equal(0, list.Index);
                var added = Assert.IsType<QueueAddedNotificationDto>(Assert.Single(list.Notifications));
                Assert.Equal(queueId, added.QueueId);
                Assert.Equal("Queue", added.Queue.Name);

                var fault = Assert.ThrowsAny<FaultException>(() => service.GetQueue(Guid.NewGuid()));
                // Accepts either the fault code name or an action ending in the fault contract,
                // and shows both values when the check fails.
                Assert.True(fault.Code.Name == "NoSuchObjectFaultContract" || (fault.Action ?? "").EndsWith("/NoSuchObjectFaultContract"), fault.Code.Name + " " + fault.Action);
                factory.Abort();
            }

            // A new configuration with the same ports and storage; the queue id kept from the
            // first run must still resolve to the queue named Queue.
            using (var launcher = new ServiceLauncher(new Configuration { ServicePort = configuration.ServicePort, FileTransferPort = configuration.FileTransferPort, StorageDirectory = storage, FlushToDisk = false }))
            {
                launcher.Start();
                var factory = Configuration.CreateServiceChannelFactory("localhost", configuration.ServicePort, callback);
                Assert.Equal("Queue", factory.CreateChannel().GetQueue(queueId).Name);
                factory.Abort();
            }
            // The storage folder is removed only after both service runs have ended.
            Directory.Delete(storage, true);
        }
    }
}
