/*
 * Fetches capability documents for the driver attached to a print queue and writes each requested
 * one to its output path. Execute validates the request list, then connects a Manager, locates and
 * refreshes the queue, and picks a source: an issue document when the queue has no driver, the
 * build processor's own Capabilities resource when GetLevel reports Native, or the database query
 * keyed by the device model otherwise. GetLevel ranks drivers by a BP.Capabilities property on the
 * queue, then on the driver, then by presence in the embedded old-driver list.
 * GetBooleanCapability reads one flag from a capabilities object, falling back to ProcessingData
 * defaults.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Nordeno.BuildProcessor.ClientTools.Core;
using Nordeno.BuildProcessor.Schemas2016;
using Zendeno;
using DriverCapabilities = Nordeno.BuildProcessor.Schemas2016.DriverCapabilities;

namespace Nordeno.BuildProcessor.ClientTools
{
    /// <summary>
    /// represents the query to retrieve the capabilities / private capabilities of the driver associated with the specified queue.
    /// </summary>
    public sealed class DriverCapabilitiesQuery
    {
        /// <summary>
        /// Caches, across all instances, whether the Queue constructor can be invoked; null means
        /// it has not been tried yet.
        /// </summary>
        static Nullable<bool> _canGetQueueDirectly = null;

        /// <summary>
        /// Gets or sets the license manager.
        /// </summary>
        public ILicenseManager LicenseManager { get; set; }

        /// <summary>
        /// Gets or sets the queue id.
        /// </summary>
        public Guid QueueId { get; set; }

        /// <summary>
        /// Represents the set of items to retrieve.
        /// </summary>
        public IEnumerable<DriverCapabilitiesRequestItem> RequestItems { get; set; }

        /// <summary>
        /// Gets a set of result items.
        /// </summary>
        public IEnumerable<DriverCapabilitiesResultItem> ResultItems { get; private set; }

        /// <summary>
        /// Gets or sets a CancellationToken value that can be used to cancel the query.
        /// </summary>
        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Gets or sets a value specifying the amount of time to wait until a response is received from a resource manager.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        static Nullable<bool> AreCapabilitiesSupported(IEnumerable<Property> properties)
        {
            // Property names match ignoring case; a missing property yields null, which GetLevel
            // treats as false through GetValueOrDefault.
            var property = properties.FirstOrDefault(p => StringComparer.OrdinalIgnoreCase.Equals(p.Name, "BP.Capabilities"));
            return (property != null) ? Convert.ToBoolean(property.Value, System.Globalization.CultureInfo.InvariantCulture) : (Nullable<bool>)null;
        }

        static Queue GetRefreshedQueue(Manager manager, Guid queueId)
        {
            Queue queue = null;
            // The constructor is attempted on the first call and after any success; once it throws
            // MissingMethodException, later calls go straight to enumerating the manager's queues.
            if (!_canGetQueueDirectly.HasValue || _canGetQueueDirectly.Value)
            {
                // Print3d.Queue doesn't expose a public constructor, so use the internal constructor explicitly.
                try
                {
                    queue = (Queue)Activator.CreateInstance(typeof(Queue), manager, queueId);
                    _canGetQueueDirectly = true;
                }
                catch (MissingMethodException)
                {
                    _canGetQueueDirectly = false;
                }
            }
            if (queue == null)
            {
                // Print3d.Queues doesn't expose a public class, so we can't enumerate them like we'd want to.
                queue = manager.GetQueues().FirstOrDefault(q => q.Id == queueId);
                if (queue == null)
                {
                    throw new InvalidOperationException(String.Format("Cannot locate the queue {0}.", queueId));
                }
            }
            // Both lookup paths end here, so the returned queue carries freshly refreshed driver,
            // device and property data.
            queue.Refresh();
            return queue;
        }

        static DriverCapabilitiesResultItem CreateResultItemFromStream(DriverCapabilitiesRequestItem requestItem, string version, Stream stream)
        {
            // GetDirectoryName returns null for a root path such as C:\, which is reported as a
            // missing directory; otherwise the directory is created when absent.
            string directoryName = Path.GetDirectoryName(requestItem.OutputPath);
            if (directoryName == null)
                throw new DirectoryNotFoundException(requestItem.OutputPath + " not found");
            if (!Directory.Exists(directoryName))
                Directory.CreateDirectory(directoryName);

            // FileMode.Create overwrites any existing file, and the copy starts at the source
            // stream's current position.
            using (var target = new FileStream(requestItem.OutputPath, FileMode.Create))
            {
                stream.CopyTo(target);
            }

            return new DriverCapabilitiesResultItem
            {
                ItemType = requestItem.ItemType,
                Version = version,
                OutputPath = requestItem.OutputPath
            };
        }

        IEnumerable<DriverCapabilitiesResultItem> GetCapabilitiesFromBP(Queue queue)
        {
            // Only requests that accept BP_SchemaVersion are kept; ToDictionary throws if two of
            // them share an ItemType, and request types other than the two capability kinds get no
            // result here.
            var itemByType = RequestItems.Where(i => i.SupportedVersions.Contains(BPConstants.BP_SchemaVersion))
                .ToDictionary(i => i.ItemType, i => i);

            using (var query = new CapabilitiesQuery(queue) { CapabilitiesEnabled = itemByType.ContainsKey(DriverCapabilitiesItemType.Capabilities),
                                                              PrivateCapabilitiesEnabled = itemByType.ContainsKey(DriverCapabilitiesItemType.PrivateCapabilities) })
            {
                // This method is an iterator, so the query runs, files are written and the query
                // is disposed only as the caller enumerates; GetCapabilities forces that with
                // ToList while the manager is still connected.
                query.Execute(CancellationToken);
            

                // Each output stream is disposed after its file is written, and its request is
                // looked up by type in the dictionary built above.
                if (query.CapabilitiesEnabled)
                    using (Stream content = query.ReadCapabilities())
                    {
                        yield return CreateResultItemFromStream(itemByType[DriverCapabilitiesItemType.Capabilities], BPConstants.BP_SchemaVersion,
                            content);
                    }

                if (query.PrivateCapabilitiesEnabled)
                    using (Stream content = query.ReadPrivateCapabilities())
                    {
                        yield return CreateResultItemFromStream(itemByType[DriverCapabilitiesItemType.PrivateCapabilities], BPConstants.BP_SchemaVersion,
                            content);
                    }
            }
        }

        IEnumerable<DriverCapabilitiesResultItem> GetCapabilities()
        {
            // The manager is disconnected in the finally block on every path, including
            // exceptions, which is why the build processor results are materialised with ToList
            // before returning.
            var manager = new Manager();
            try
            {
                var queue = GetRefreshedQueue(manager, QueueId);

                Driver driver = queue.Driver;
                // With no driver assigned, each capability request gets a written issue document
                // instead of an exception.
                if (driver == null)
                {
                    return MissingBpIssues();
                }

                // Both Emulated and None levels fall through to the database query below; only
                // Native reads from the build processor.
                if (GetLevel(queue) == DriverCapabilitiesLevel.Native)
                {
                    return GetCapabilitiesFromBP(queue).ToList();
                }

                var device = queue.Device;
                // The device is refreshed so its ModelId is current before it keys the database
                // lookup.
                device.Refresh();
                return GetCapabilitiesFromDatabase(driver, device.ModelId);
            }
            finally
            {
                manager.Disconnect();
            }
        }

        IEnumerable<DriverCapabilitiesResultItem> GetCapabilitiesFromDatabase(Driver driver, Guid modelID)
        {
            var query = new Core.DatabaseQuery();
            query.LicenseManager = LicenseManager;
            query.CancellationToken = CancellationToken;
            query.RequestItems = RequestItems;
            driver.Refresh();
            // Version.Parse throws if the driver reports a version string that is not in
            // major.minor[.build[.revision]] form.
            var version = Version.Parse(driver.Version);
            return query.Query(driver.Id, version, modelID);
        }
        
        IEnumerable<DriverCapabilitiesResultItem> MissingBpIssues()
        {
            var resultItems = new List<DriverCapabilitiesResultItem>();
            foreach (var requestItem in RequestItems)
            {
                // Cancellation is checked before each item, so files written for earlier items
                // remain on disk if it is requested midway.
                CancellationToken.ThrowIfCancellationRequested();
                WriteMissingBpIssue(requestItem, resultItems);
            }

            return resultItems;
        }

        static void WriteMissingBpIssue(DriverCapabilitiesRequestItem requestItem, List<DriverCapabilitiesResultItem> resultItems)
        {
            switch (requestItem.ItemType)
            {
                case DriverCapabilitiesItemType.Capabilities:
                case DriverCapabilitiesItemType.PrivateCapabilities:
                    // Requests that do not accept BP_SchemaVersion, or have no versions, are
                    // skipped silently with no file and no result item.
                    if (requestItem.SupportedVersions != null &&
                        requestItem.SupportedVersions.Contains(BPConstants.BP_SchemaVersion))
                    {
                        var driverIssue = new DriverIssue
                        {
                            Id = DriverIssueId.Configuration,
                            Title = "Missing Build Processor",
                            Description = "The specified machine has no build processor assigned.",
                            Severity = DriverIssueSeverity.Critical,
                        };
                        WriteDriverIssue(requestItem.OutputPath, driverIssue);
                        var resultItem = new DriverCapabilitiesResultItem
                        {
                            ItemType = requestItem.ItemType,
                            Version = BPConstants.BP_SchemaVersion,
                            OutputPath = requestItem.OutputPath
                        };
                        resultItems.Add(resultItem);
                    }
                    break;
                // Any item type other than the two capability kinds throws, so one such request
                // aborts the whole list.
                default:
                    throw new InvalidOperationException();
            }
        }

        static void WriteDriverIssue(string filePath, DriverIssue driverIssue)
        {
            // The written document holds only the issue, so readers see a capabilities file with
            // no Capabilities element and one critical configuration issue.
            var driverCapabilities = new DriverCapabilities
            {
                DriverIssues = new DriverIssues
                {
                    DriverIssue = new[] {driverIssue}
                }
            };
            var directoryName = Path.GetDirectoryName(filePath);
            if (directoryName == null)
                throw new DirectoryNotFoundException(filePath + " not found");
            // CreateDirectory does nothing when the directory already exists, so no existence
            // check is needed.
            Directory.CreateDirectory(directoryName);
            XmlIO.SaveObjectToFile(filePath, driverCapabilities);
        }

        /// <summary>
        /// Executes the query and stores the result in the ResultItems property.
        /// </summary>
        public void Execute()
        {
            // ResultItems is cleared first so a failed or skipped run never leaves a previous
            // result visible.
            this.ResultItems = null;

            // A null request list leaves ResultItems null, while an empty list yields an empty
            // sequence, so callers can tell the two apart.
            if (this.RequestItems == null)
            {
                return;
            }
            if (!this.RequestItems.Any())
            {
                this.ResultItems = Enumerable.Empty<DriverCapabilitiesResultItem>();
                return;
            }
            // The queue check comes after the empty-list check, so an empty request succeeds even
            // without a queue.
            if (this.QueueId == Guid.Empty)
            {
                throw new InvalidOperationException("Unspecified queue.");
            }

            this.ResultItems = GetCapabilities();
        }

        /// <summary>
        /// Gets the capabilities level for the driver associated with the specified queue.
        /// </summary>
        /// <param name="queueId">Specifies the queue to return the value for.</param>
        /// <returns>Returns the specified driver capabilities level.</returns>
        public static DriverCapabilitiesLevel GetLevel(Guid queueId)
        {
            var manager = new Manager();
            try
            {
                var queue = GetRefreshedQueue(manager, queueId);
                return GetLevel(queue);
            }
            finally
            {
                manager.Disconnect();
            }
        }

        private static DriverCapabilitiesLevel GetLevel(Queue queue)
        {
            var driver = queue.Driver;
            if (driver == null)
            {
                return DriverCapabilitiesLevel.None;
            }
            // Queue properties are checked before the driver is refreshed, so a queue marked
            // BP.Capabilities true is Native without refreshing the driver.
            if (AreCapabilitiesSupported(queue.Properties).GetValueOrDefault())
            {
                return DriverCapabilitiesLevel.Native;
            }

            driver.Refresh();
            if (AreCapabilitiesSupported(driver.Properties).GetValueOrDefault())
            {
                return DriverCapabilitiesLevel.Native;
            }

            // A match in the embedded old-driver list marks the driver Emulated; Guid.Parse throws
            // on a malformed DriverId reached before a match.
            if (OldBPDriversKeeper.Instance.OldBPDriversDataContainer.OldBPDriverDataArray.Any(d => Guid.Parse(d.DriverId) == driver.Id))
            {
                return DriverCapabilitiesLevel.Emulated;
            }
            return DriverCapabilitiesLevel.None;
        }

        internal static bool IsSupportedMeshSupport(DriverCapabilities driverCapabilities)
        {
            // Mesh support is the negation of NoMeshSupport, so an absent capability means
            // supported only if ProcessingData defaults NoMeshSupport to false.
            return !DriverCapabilitiesQuery.GetBooleanCapability(driverCapabilities, "NoMeshSupport");
        }

        /// <summary>
        /// return boolean value that indicates whether mesh is supported for the driver that is associated with the specified queue id.
        /// </summary>
        /// <param name="queueId"> The queue id.</param>
        /// <returns> returns boolean value that indicates whether mesh is supported for the driver associated with the specified driver. </returns>
        public static bool IsSupportedMeshSupport(Guid queueId)
        {
            // The private capabilities object is cast to DriverCapabilities to read the shared
            // Capabilities list.
            DriverCapabilities driverCapabilities = (DriverCapabilities)QueryExecutor.QueryPrivateCapabilities(queueId);
            return IsSupportedMeshSupport(driverCapabilities);
        }

        static bool GetDefaultBooleanCapabilityValue(string capabilityId)
        {
            // SingleOrDefault matches property names case-sensitively; a name that is not a public
            // bool property of ProcessingData, such as a misspelled capability Id, throws
            // ArgumentException.
            var processingDataProprty = _availableCapabilities.SingleOrDefault(p => p.Name == capabilityId);
            if (processingDataProprty == null)
            {
                throw new ArgumentException(String.Format("Requested capability {0} is not part of Capabilities in DriverCapabilities schema or is not a valid boolean capability", capabilityId));
            }
            return (bool)processingDataProprty.GetValue(_processingData);
        }

        /// <summary>
        /// Gets a boolean value of a defined capability or a default value.
        /// </summary>
        /// <param name="capabilities">DriverCapabilities</param>
        /// <param name="capabilityId">Name of the capability</param>
        /// <returns>Value of the capability</returns>
        public static bool GetBooleanCapability(DriverCapabilities capabilities, string capabilityId)
        {
            // The null-conditional chain makes a null object, or one without Capabilities or
            // Items, fall back to the default; Id matching is case-sensitive and items that are
            // not Capability are ignored.
            var capability = capabilities
                    ?.Capabilities
                    ?.Items
                    ?.OfType<Capability>()
                    .FirstOrDefault(c => c.Id == capabilityId);
            
            if (capability != null)
            {
                // Convert.ToBoolean accepts true or false in any case, so the lowercase values
                // XmlConvert writes in CapabilitiesFactory parse back; any other text throws
                // FormatException.
                return Convert.ToBoolean(capability.Value);
            }

            return GetDefaultBooleanCapabilityValue(capabilityId);
        }

        private static readonly ProcessingData _processingData = new ProcessingData();
        /// <summary>
        /// Built once from a default ProcessingData; this initializer must stay after
        /// _processingData because static field initializers run in textual order.
        /// </summary>
        private static readonly List<PropertyInfo> _availableCapabilities =
                _processingData.GetType()
                    .GetProperties()
                    .Where(p => p.PropertyType == typeof(bool))
                    .ToList();
    }
}
