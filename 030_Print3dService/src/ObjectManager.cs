/*
 * Keeps the in-memory registries of devices, drivers and queues, each keyed by Id, in step with
 * persistent storage, and holds the server-wide security descriptor. RestoreFromStorage fills the
 * registries from storage, reports unreadable entries through CorruptedObjectFound while moving
 * them to Junk, and then discards devices that no queue refers to. Register methods reserve an Id
 * with a null placeholder, create and commit a storage entity, and only then publish the object,
 * undoing each step if a later one fails. Lookups and enumerations skip placeholders, and changes
 * in the queue count are pushed to the performance data.
 */
using Nordeno.BuildProcessor;
using Nordeno.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

namespace Print3dService
{
    internal sealed class ObjectManager : ISecurableObject<ServerSecurity, ServerRights>
    {
        private readonly IObjectContext _ownerContext;

        public ObjectManager(IObjectContext ownerContext)
        {
            _ownerContext = ownerContext;
        }

        /// <summary>
        /// The order matters. Queues resolve their device and drivers through GetDevice and
        /// GetDriver, so devices and drivers must be loaded first. RemoveUnusedDevices reads
        /// _queues, so it runs last.
        /// </summary>
        public void RestoreFromStorage()
        {
            RestoreSecurity();

            RestoreDevices();
            RestoreDrivers();
            RestoreQueues();

            RemoveUnusedDevices();
        }

        private Configuration Configuration { get { return _ownerContext.Configuration; } }
        private IStorage Storage { get { return _ownerContext.Configuration.Storage; } }
        private Zendeno.LogBase Log { get { return _ownerContext.Log; } }

        #region Security

        private readonly object _securityDescriptorLock = new object();
        private SecurityDescriptor _securityDescriptor;

        /// <summary>
        /// TryGetSecurityDescriptor writes into the field directly. When it returns false the field
        /// is replaced by the default server descriptor, which is kept in memory only and not
        /// written to storage here.
        /// </summary>
        private void RestoreSecurity()
        {
            // Use default security if it doesn't exists or cannot be read.
            if (!Storage.TryGetSecurityDescriptor(out _securityDescriptor))
            {
                var security = ServerSecurity.CreateDefault(SecurityHelper.ServerIdentity);
                _securityDescriptor = security.GetSecurityDescriptor();
            }
        }

        #endregion

        #region Objects registry

        // Access to the objects registry is treaded-safely thanks to the locking-free ConcurrentDictionary<>.
        /// <summary>
        /// Devices.
        /// </summary>
        private ConcurrentDictionary<Guid, Device> _devices;

        /// <summary>
        /// Drivers.
        /// </summary>
        private ConcurrentDictionary<Guid, Driver> _drivers;

        /// <summary>
        /// Queues.
        /// </summary>
        private ConcurrentDictionary<Guid, Queue> _queues;

        /// <summary>
        /// Throws for any Id already present, including a placeholder left by a registration still
        /// in progress on another thread.
        /// </summary>
        private static void PreRegisterObject<T>(ConcurrentDictionary<Guid, T> objs, T obj) where T: class, IPersistentObject
        {
            if (!TryPreRegisterObject(objs, obj))
                throw new InvalidOperationException(string.Format("The {0} {1} is already registered.", typeof(T).Name, obj.Id));
        }

        private static bool TryPreRegisterObject<T>(ConcurrentDictionary<Guid, T> objs, T obj) where T: class, IPersistentObject
        {
            // Reserves the Id with a null value. TryAdd is atomic, so when two registrations with
            // the same Id run at once only one gets true.
            return objs.TryAdd(obj.Id, null);
        }

        private static void RegisterObject<T>(ConcurrentDictionary<Guid, T> objs, T obj) where T: class, IPersistentObject
        {
            // Overwrites the placeholder with the real object, which makes it visible to
            // GetObjects and lookups.
            objs[obj.Id] = obj;
        }

        /// <summary>
        /// Throws ObjectNotFoundException when the Id is absent. It also removes a null
        /// placeholder, which is how a failed registration releases its reservation.
        /// </summary>
        private static void UnregisterObject<T>(ConcurrentDictionary<Guid, T> objs, T obj) where T: class, IPersistentObject
        {
            T removed;
            if (!objs.TryRemove(obj.Id, out removed))
                throw new ObjectNotFoundException(obj.Id, typeof(T));
        }

        private static T TryGetObjectById<T>(ConcurrentDictionary<Guid, T> objs, Guid id) where T: class, IPersistentObject
        {
            T result;
            // A missing Id and a placeholder both give null, so an object still being registered
            // looks absent.
            objs.TryGetValue(id, out result);
            return result;
        }

        private T GetObjectById<T>(ConcurrentDictionary<Guid, T> objs, Guid id) where T: class, IPersistentObject
        {
            var result = TryGetObjectById(objs, id);
            if (result == null)
                throw new ObjectNotFoundException(id, typeof(T));

            return result;
        }

        private static IEnumerable<T> GetObjects<T>(ConcurrentDictionary<Guid, T> objs) where T: class, IPersistentObject
        {
            // Copies into an immutable array, so callers get a snapshot that later adds or
            // removals do not change.
            return (from v in objs.Values where v != null select v).ToImmutableArray(); /* omit pre-registrations */
        }

        private static void ReplaceObjectById<T>(ConcurrentDictionary<Guid, T> objs, Guid id, T newObj) where T: class, IPersistentObject
        {
            // Adds the entry when the Id is missing instead of failing, and ignores any existing
            // value.
            objs.AddOrUpdate(id, newObj, (a, b) => newObj);
        }

        #endregion

        #region Devices

        public event EventHandler<CorruptedStorageException> CorruptedObjectFound;

        /// <summary>
        /// Called from inside parallel restore queries, so the logging, the move to Junk and the
        /// event handlers may run on several threads at once.
        /// </summary>
        private void RaiseCorruptedObjectFound(IStorageEntity entity, CorruptedStorageException error)
        {
            Log.Error("Detected a storage corruption: {0} \"{1}\" {2}: {3}", error.CorruptedObjectType, error.CorruptedObjectName ?? "n/a",
                error.CorruptedObjectId != Guid.Empty ? error.CorruptedObjectId.ToString() : "n/a", error.InnerException);
            Log.Warning("Moving \"{0}\" to Junk...", entity);
            Storage.MoveToJunk(entity);
            CorruptedObjectFound(this, error);
        }

        /// <summary>
        /// Registers a new device.
        /// </summary>
        public void RegisterDevice(Device device)
        {
            // If this throws, the try below is never entered, so an existing registration with the
            // same Id is left untouched.
            PreRegisterObject(_devices, device);

            try
            {
                device.StorageEntity = Storage.AddDevice(device.Id);

                try
                {
                    // A null context with Store only writes the state without sending a
                    // notification.
                    device.CommitChanges(null /* Store only */, CommitOptions.Store);
                }
                catch
                {
                    // Removes the entity just created, so storage holds no device without a
                    // registry entry. The outer catch then drops the placeholder.
                    Storage.Delete(device.StorageEntity);
                    device.StorageEntity = null;
                    throw;
                }

                RegisterObject(_devices, device);
            }
            catch
            {
                UnregisterObject(_devices, device);
                throw;
            }
        }

        /// <summary>
        /// Restores devices from stable storage.
        /// </summary>
        private void RestoreDevices()
        {
            // Each device entity is parsed on a PLINQ worker. A CorruptedStorageException moves
            // that entity to Junk and yields null, which is filtered out before the dictionary is
            // built, so one bad entry does not stop the rest. Other exceptions are not caught
            // here.
            _devices = Storage.GetDevices().
                /* Parallelize restoring */ AsParallel().
                Select(entity =>
                {
                    Device result;
                    try
                    {
                        result = new Device(_ownerContext, Storage.GetMetadata<DevicePO>(entity));
                    }
                    catch (CorruptedStorageException e)
                    {
                        RaiseCorruptedObjectFound(entity, e);
                        return null;
                    }

                    result.StorageEntity = entity;
                    return result;
                }).
                /* Ignore devices which cannot be restored due to parsing errors. */
                Where(e => e != null).
                ToConcurrentDictionary(d => d.Id);
        }

        private void RemoveUnusedDevices()
        {
            // A device is unused when no queue's Device has its Id. After RestoreQueues every
            // value in _queues is a real queue, with no placeholders.
            var unusedDevices = from d in _devices
                                where !_queues.Any(q => q.Value.Device.Id == d.Value.Id)
                                select d.Value;

            // ToArray runs the query to completion before the loop removes entries from _devices.
            foreach (var device in unusedDevices.ToArray())
            {
                Log.Info("Moving \"{0}\" (name: {1}, model: {2}) to Junk...", device.StorageEntity, device.Name, device.ModelId);
                Storage.MoveToJunk(device.StorageEntity);
                Device removedDevice;
                _devices.TryRemove(device.Id, out removedDevice);
            }
        }

        /// <summary>
        /// Unregisters a device.
        /// </summary>
        public void UnregisterDevice(Device device)
        {
            // Removes the registry entry before deleting storage, so an unregistered device throws
            // before its storage is touched.
            UnregisterObject(_devices, device);
            Storage.Delete(device.StorageEntity);
            device.StorageEntity = null;
        }

        /// <summary>
        /// Gets all the devices.
        /// </summary>
        public IEnumerable<Device> Devices { get { return GetObjects(_devices); } }

        /// <summary>
        /// Gets specified device.
        /// </summary>
        public Device GetDevice(Guid id)
        {
            return GetObjectById(_devices, id);
        }

        #endregion
        #region Drivers

        /// <summary>
        /// Registers a new driver.
        /// </summary>
        public bool TryRegisterDriver(Driver driver)
        {
            // Returns false instead of throwing when the Id is already present or reserved;
            // storage is not touched in that case.
            if (!TryPreRegisterObject(_drivers, driver))
                return false;

            try
            {
                driver.StorageEntity = Storage.AddDriver(driver.Id);

                try
                {
                    driver.CommitChanges(null /* Store only */, CommitOptions.Store);
                }
                catch
                {
                    Storage.Delete(driver.StorageEntity);
                    driver.StorageEntity = null;
                    throw;
                }

                RegisterObject(_drivers, driver);
                return true;
            }
            catch
            {
                UnregisterObject(_drivers, driver);
                throw;
            }
        }

        /// <summary>
        /// Replaces a driver with a new one.
        /// </summary>
        /// <exception cref="ObjectNotFoundException">When the specified driver wasn't found.</exception>
        public void ReplaceDriver(Driver oldDriver, Driver newDriver)
        {
            // The new driver takes over the old driver's storage entity, so its commit overwrites
            // the same stored record. The old instance is left with no entity.
            newDriver.StorageEntity = oldDriver.StorageEntity;
            oldDriver.StorageEntity = null;
            // Commits through a transaction with Store plus Notify before the registry switches to
            // the new instance. If this throws, the registry still holds the old driver, whose
            // StorageEntity is now null.
            newDriver.CommitChanges();
            // Stores newDriver under oldDriver.Id, adding it if that Id was not registered.
            ReplaceObjectById(_drivers, oldDriver.Id, newDriver);
        }

        /// <summary>
        /// Restores drivers from stable storage.
        /// </summary>
        private void RestoreDrivers()
        {
            // Follows the same pattern as RestoreDevices, but only the metadata read is guarded.
            // An exception from Driver.CreateFromStorage is not turned into a Junk move.
            _drivers = Storage.GetDrivers().
                /* Parallelize drivers restoring */ AsParallel().
                Select(entity =>
                {
                    DriverPO po;
                    try
                    {
                        po = Storage.GetMetadata<DriverPO>(entity);
                    }
                    catch (CorruptedStorageException e)
                    {
                        RaiseCorruptedObjectFound(entity, e);
                        return null;
                    }

                    var result = Driver.CreateFromStorage(_ownerContext, po);
                    result.StorageEntity = entity;
                    return result;
                }).
                /* Ignore drivers which cannot be restored due to parsing errors. */
                Where(e => e != null).
                ToConcurrentDictionary(d => d.Id);
        }

        /// <summary>
        /// Unregisters a driver.
        /// </summary>
        public void UnregisterDriver(Driver driver)
        {
            UnregisterObject(_drivers, driver);
            Storage.Delete(driver.StorageEntity);
            driver.StorageEntity = null;
        }

        /// <summary>
        /// Gets all the drivers.
        /// </summary>
        public IEnumerable<Driver> Drivers { get { return GetObjects(_drivers); } }

        /// <summary>
        /// Gets specified driver.
        /// </summary>
        public Driver GetDriver(Guid id) { return GetObjectById(_drivers, id); }

        /// <summary>
        /// Tries to get specified driver.
        /// </summary>
        public Driver TryGetDriver(Guid id) { return TryGetObjectById(_drivers, id); }

        #endregion
        #region Queues

        /// <summary>
        /// Registers a new queue.
        /// </summary>
        public void RegisterQueue(Queue queue)
        {
            // A duplicate Id throws InvalidOperationException here, where drivers return false.
            PreRegisterObject(_queues, queue);

            try
            {
                queue.StorageEntity = Storage.AddQueue(queue.Id);

                try
                {
                    queue.CommitChanges(null /* Store only */, CommitOptions.Store);
                }
                catch
                {
                    Storage.Delete(queue.StorageEntity);
                    queue.StorageEntity = null;
                    throw;
                }

                RegisterObject(_queues, queue);
            }
            catch
            {
                UnregisterObject(_queues, queue);
                throw;
            }

            // Reached only after a successful registration, since the catch rethrows. The count it
            // reports includes any placeholders reserved at that moment.
            UpdatePerformanceData();
        }

        /// <summary>
        /// Builds two index-aligned lists. The queue's own driver comes first when DriverId is set,
        /// followed by each filter driver in order, and the properties at the same position belong
        /// to that driver. For example, a queue with a driver and two filters gives three drivers
        /// and three property sets. GetDriver throws ObjectNotFoundException for an unknown Id,
        /// which RestoreQueues turns into a corrupted-queue report.
        /// </summary>
        private DriverManager.CreationInformation RestoreDriverSetup(QueuePO queuePO)
        {
            var creationInfo = new List<Driver>();
            var driversProperties = new List<IEnumerable<PropertyPO>>();

            // Queue driver.
            if (queuePO.DriverId != Guid.Empty)
            {
                var driver = GetDriver(queuePO.DriverId);
                creationInfo.Add(driver);
                driversProperties.Add(queuePO.Properties);
            }

            // Filter drivers.
            if (queuePO.FilterDrivers != null)
            {
                foreach (var filterPO in queuePO.FilterDrivers)
                {
                    var driver = GetDriver(filterPO.DriverId);
                    creationInfo.Add(driver);
                    driversProperties.Add(filterPO.Properties);
                }
            }

            return new DriverManager.CreationInformation
                {
                    AddDrivers = creationInfo,
                    AddDriverProperties = driversProperties,
                    // No host given implies local monitoring.
                    IsMonitorEnabled = string.IsNullOrEmpty(queuePO.Host)
                };
        }

        /// <summary>
        /// Restores queues from stable storage.
        /// </summary>
        private void RestoreQueues()
        {
            // It is possible that a queue doesn't support security;
            // in such a case we create the default security.
            var serverSecurity = new Lazy<ServerSecurity>(() => GetAccessControl());

            // A queue with no stored descriptor gets a default derived from the server security,
            // which the Lazy builds at most once even though the query runs in parallel. Jobs
            // without one get a default derived from their queue's security in the same way. Each
            // default is written into the PO before the object is created from it.
            _queues = Storage.GetQueues().
                // Restore queues in parallel.
                AsParallel().
                Select(queueEntity =>
                {
                    QueuePO queuePO;
                    try
                    {
                        queuePO = Storage.GetMetadata<QueuePO>(queueEntity);
                    }
                    catch (CorruptedStorageException e)
                    {
                        RaiseCorruptedObjectFound(queueEntity, e);
                        return null;
                    }

                    if (queuePO.SecurityDescriptor == null)
                    {
                        var sd = QueueSecurity.CreateDefault(serverSecurity.Value, SecurityHelper.ServerIdentity).GetSecurityDescriptor();
                        queuePO.SecurityDescriptor = sd.SddlForm;
                        queuePO.SecurityDescriptorRevision = sd.Revision;
                    }

                    try
                    {
                        // GetDevice throws ObjectNotFoundException when the queue's device was not
                        // restored, for example because its entity was corrupt. The catch below
                        // then reports this queue as corrupt too.
                        var queue = Queue.CreateFromStorage(_ownerContext, queuePO,
                            GetDevice(queuePO.DeviceId),
                            RestoreDriverSetup(queuePO));
                        queue.StorageEntity = queueEntity;

                        var queueSecurity = new Lazy<QueueSecurity>(() => queue.GetAccessControl());

                        // The job sequence is a deferred query, not a list; jobs are read from
                        // storage only when the sequence is enumerated.
                        var jobs =
                            Storage.GetJobs(queueEntity).
                        Select(jobEntity =>
                        {
                            JobPO jobPO;
                            try
                            {
                                 jobPO = Storage.GetMetadata<JobPO>(jobEntity);
                            }
                            catch (CorruptedStorageException e)
                            {
                                // Records the owning queue on the exception before it is logged
                                // and passed to CorruptedObjectFound.
                                e.OwnerObjectId = queue.Id;
                                RaiseCorruptedObjectFound(jobEntity, e);
                                return null;
                            }

                            if (jobPO.SecurityDescriptor == null)
                            {
                                var sd = JobSecurity.CreateDefault(queueSecurity.Value, SecurityHelper.ServerIdentity).GetSecurityDescriptor();
                                jobPO.SecurityDescriptor = sd.SddlForm;
                                jobPO.SecurityDescriptorRevision = sd.Revision;
                            }

                            var job = Job.CreateFromStorage(queue, jobPO);
                                job.StorageEntity = jobEntity;
                                return job;
                            }).Where(j => j != null);
                        queue.SetRestoredJobs(jobs);

                        return queue;
                    }
                    catch (ObjectNotFoundException e)
                    {
                        // Wraps the lookup failure as a queue corruption, so the queue entity is
                        // moved to Junk like any unreadable entry.
                        RaiseCorruptedObjectFound(queueEntity, new CorruptedStorageException(CorruptedStorageException.ObjectType.Queue,
                            queuePO.Id, queuePO.Name, e));
                        return null;
                    }
                }).Where(queue => queue != null).ToConcurrentDictionary(q => q.Id);

            // Called once after the whole parallel restore, not once per queue.
            UpdatePerformanceData();
        }

        /// <summary>
        /// Unregisters a queue.
        /// </summary>
        public void UnregisterQueue(Queue queue)
        {
            // The registry entry goes first, so an unregistered queue throws before its storage is
            // deleted.
            UnregisterObject(_queues, queue);
            ConfigurationHelper.DeleteSafely(_ownerContext, queue);
            queue.StorageEntity = null;

            UpdatePerformanceData();
        }

        /// <summary>
        /// Gets all the queues.
        /// </summary>
        public IEnumerable<Queue> Queues { get { return GetObjects(_queues); } }

        /// <summary>
        /// Gets specified queue.
        /// </summary>
        public Queue GetQueue(Guid id) { return GetObjectById(_queues, id); }

        /// <summary>
        /// Gets specified job.
        /// </summary>
        public Job GetJob(Guid id)
        {
            // Searches every queue in turn, skipping placeholder entries with null values. The
            // first queue whose TryGetJob returns a job wins.
            foreach (var queue in _queues)
            {
                var job = queue.Value != null ? queue.Value.TryGetJob(id) : null;
                if (job != null) return job;
            }
            throw new ObjectNotFoundException(id, typeof(Job));
        }

        #endregion

        private void UpdatePerformanceData()
        {
            // _queues.Count counts dictionary entries, placeholders included.
            _ownerContext.Performance.UpdatePrinters(_queues.Count);
        }

        public ServerSecurity GetAccessControl()
        {
            // Each call builds a new ServerSecurity from the current descriptor while holding the
            // lock.
            lock (_securityDescriptorLock)
                return new ServerSecurity(_securityDescriptor);
        }

        public void SetAccessControl(ServerSecurity serverSecurity, UpdateObjectSecurityOptions options)
        {
            lock (_securityDescriptorLock)
            {
                // Storage is written and children are updated only when UpdateSecurityDescriptor
                // returns true. The lock is held throughout, including the per-queue propagation,
                // so concurrent calls are applied one after another.
                if (serverSecurity.UpdateSecurityDescriptor(ref _securityDescriptor))
                {
                    Storage.SetSecurityDescriptor(_securityDescriptor);
                    if (options.HasFlag(UpdateObjectSecurityOptions.Recursively))
                    {
                        // No jobs, just queues since they are the only children.
                        foreach (var queue in Queues)
                        {
                            var queueSecurity = queue.GetAccessControl();
                            queueSecurity.PropagateParentChanges(serverSecurity, options);
                            queue.SetAccessControl(queueSecurity, options);
                        }
                    }
                }
            }
        }
    }
}
