/*
 * Each test gets its own service on port 45118, a temporary folder and a raw service channel, all
 * made in the constructor. Dispose aborts the channel factory, stops the service and deletes the
 * folder, and xunit builds a new instance for every test. CreateQueue registers a driver, a device
 * and a queue through the channel. Query runs a DriverCapabilitiesQuery for one item in the 2016
 * schema and writes the result under the folder's Out directory. The tests cover three levels:
 * Native for the unchanged simulated printer, Emulated for a copy under a given id, and None for a
 * copy under a random id, which also makes Query throw.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceModel;
using System.Threading;
using System.Xml.Linq;
using Nordeno.BuildProcessor.ClientTools;
using Print3dService;
using Xunit;

namespace Print3d.Tests
{
    /// <summary>
    /// DriverCapabilitiesQuery connects through <c>new Zendeno.Manager()</c>, so the service runs on the default port 45118.
    /// </summary>
    [Collection("Service on the default port")]
    public sealed class DriverCapabilitiesTests : IDisposable
    {
        /// <summary>
        /// Folder of the Configuration assembly, where SimulatedPrinter.xml and
        /// Zendeno.SimulatedPrinter.dll are looked up.
        /// </summary>
        private static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(Configuration).Assembly.CodeBase).LocalPath);
        private readonly string _folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
        private readonly ServiceLauncher _launcher;
        private readonly ChannelFactory<IServiceContract> _factory;
        private readonly IServiceContract _service;

        public DriverCapabilitiesTests()
        {
            SynchronizationContext.SetSynchronizationContext(null);
            var fileTransferPort = DriverHost.Configuration.Service.GetFreePort();
            // Storage is a subfolder of _folder, so deleting _folder in Dispose also removes what
            // the service stored.
            _launcher = new ServiceLauncher(new Configuration { ServicePort = 45118, FileTransferPort = fileTransferPort, StorageDirectory = Path.Combine(_folder, "Storage"), InstallationDirectory = Bin, FlushToDisk = false });
            _launcher.Start();
            _factory = Configuration.CreateServiceChannelFactory("localhost", 45118, NullServiceCallbackChannel.Singleton);
            _service = _factory.CreateChannel();
        }

        public void Dispose()
        {
            // The channel goes first, then the service, and the folder last, once the service has
            // been disposed.
            _factory.Abort();
            _launcher.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>Registers the simulated printer's driver, or a copy of it under another id without "BP.Capabilities", and a queue for it.</summary>
        private Guid CreateQueue(Guid? driverId = null)
        {
            var definition = Path.Combine(Bin, "SimulatedPrinter.xml");
            // With an id, the definition is rewritten to a copy; without one, the original file is
            // registered unchanged.
            if (driverId.HasValue)
            {
                var document = XDocument.Load(definition);
                document.Root.SetAttributeValue("Id", driverId.Value);
                // Both the driver and monitor DLL elements get the full path in Bin, because the
                // copy is saved under _folder rather than beside the DLL.
                document.Root.Element("DriverDll").Value = document.Root.Element("MonitorDll").Value = Path.Combine(Bin, "Zendeno.SimulatedPrinter.dll");
                // Drops every property whose Name child is "BP.Capabilities"; a property without a
                // Name reads as null and is kept.
                document.Root.Element("Properties").Elements().Where(p => (string)p.Element("Name") == "BP.Capabilities").Remove();
                definition = Path.Combine(_folder, "Driver.xml");
                document.Save(definition);
            }
            var driver = _service.RegisterDriver(definition);
            var device = _service.RegisterDevice(new DeviceDto { Name = "Printer", ModelId = new Guid("2ec24c37-762f-4b5d-8858-ddced6c48901") });
            return _service.RegisterQueue(new QueueCreationDto { Name = "Queue", DeviceId = device, DriverIds = new[] { driver } });
        }

        private DriverCapabilitiesResultItem Query(Guid queueId, DriverCapabilitiesItemType itemType)
        {
            var query = new DriverCapabilitiesQuery
            {
                QueueId = queueId,
                RequestItems = new[] { new DriverCapabilitiesRequestItem { ItemType = itemType, SupportedVersions = new[] { KnownDriverCapabilitiesVersion.Schema2016 }, OutputPath = Path.Combine(_folder, "Out", itemType + ".xml") } },
            };
            query.Execute();
            // One request item must give exactly one result item; none or several fails here.
            return Assert.Single(query.ResultItems);
        }

        [Fact]
        public void SimulatedPrinterAnswersItsCapabilitiesNatively()
        {
            var queueId = CreateQueue();
            Assert.Equal(DriverCapabilitiesLevel.Native, DriverCapabilitiesQuery.GetLevel(queueId));

            var item = Query(queueId, DriverCapabilitiesItemType.Capabilities);
            Assert.Equal(KnownDriverCapabilitiesVersion.Schema2016, item.Version);
            // Single requires exactly one Capability element in the 2016 namespace across the
            // whole output file.
            var capability = XDocument.Load(item.OutputPath).Descendants(XName.Get("Capability", KnownDriverCapabilitiesVersion.Schema2016)).Single();
            Assert.Equal("NoMeshSupport", (string)capability.Attribute("Id"));
            Assert.True(DriverCapabilitiesQuery.IsSupportedMeshSupport(queueId));
        }

        [Fact]
        public void OlderDriverIsEmulatedFromTheDatabase()
        {
            // The database's slice build processor: it has no mesh support.
            var queueId = CreateQueue(new Guid("8a6d4e0b-2c7f-4b39-b5e1-7d9a3f6c0e24"));
            Assert.Equal(DriverCapabilitiesLevel.Emulated, DriverCapabilitiesQuery.GetLevel(queueId));
            Assert.Contains("NoMeshSupport", File.ReadAllText(Query(queueId, DriverCapabilitiesItemType.Capabilities).OutputPath));
            Assert.False(DriverCapabilitiesQuery.IsSupportedMeshSupport(queueId));
        }

        [Fact]
        public void DriverInNeitherPrinterNorDatabaseIsUnsupported()
        {
            // A random id is matched neither by the capabilities property, which the copy lacks,
            // nor by any known database entry, so the level is None.
            var queueId = CreateQueue(Guid.NewGuid());
            Assert.Equal(DriverCapabilitiesLevel.None, DriverCapabilitiesQuery.GetLevel(queueId));
            // Without any source for its capabilities, executing the query throws
            // UnsupportedDriverException.
            Assert.Throws<UnsupportedDriverException>(() => Query(queueId, DriverCapabilitiesItemType.Capabilities));
        }
    }
}
