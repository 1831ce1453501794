/*
 * Persists the print server's storage (the storage record, drivers, devices, queues, jobs and file
 * batches) as a directory tree of XML metadata files and data subdirectories. Each private entity
 * class maps one kind of object to its file or directory and loads its metadata through a shared
 * fallback chain: the main file, then a ".tmp" sibling, then optionally a ".bak" sibling.
 * StorageFileSystem hands these entities out as IStorageEntity handles and casts them back to the
 * concrete classes, so callers must pass only handles it created. Setting ServerRunningStatus to
 * StartingUp must come first: it takes the exclusive lock file and loads the storage metadata that
 * MachineId, the security descriptor and FilterDriverEnabled read.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;

using Nordeno;
using Nordeno.CodeMaintenance;
using Nordeno.IO;
using Nordeno.Text;
using Zendeno;

namespace Print3dService
{
    /// <summary>
    /// Implementation of <see cref="IStorage"/> using the file system.
    /// </summary>
    /// <remarks>
    /// The storage is organized in directories, with subdirectories and metadata files for entities.
    /// The storage directory contains a XML file with the storage version and other metadata.
    /// Each device and driver has a XML file in the storage directory. Queues, jobs and file batches
    /// have subdirectories in the storage directory. Queues and jobs are also described by a metadata file in the
    /// respective subdirectory.
    /// </remarks>
    public sealed class StorageFileSystem : IStorage, IDisposable
    {
        /// <summary>
        /// One instance is created per StorageFileSystem and shared by every entity it creates, so
        /// all metadata saves use the same retry and flush settings.
        /// </summary>
        private sealed class EntityContext
        {
            public XmlSerialization.SaveToFileOptions SaveMetadataOptions { get; set; }
        }

        /// <summary>
        /// Base of all entities; Location is the metadata file path for file entities and the
        /// directory path for directory entities, and MoveToJunk relies on it starting with the
        /// storage location.
        /// </summary>
        private abstract class EntityBase : IStorageEntity
        {
            protected EntityBase(EntityContext context, string location)
            {
                // Only the location is checked; a null context is accepted here and fails later,
                // when SaveMetadata reads Context.SaveMetadataOptions.
                if (string.IsNullOrEmpty(location))
                    throw new ArgumentException("Invalid location.");

                Context = context;
                Location = location;
            }

            public abstract T LoadMetadata<T>() where T : class;

            public abstract void SaveMetadata(object metadata);

            public abstract void Delete();

            public EntityContext Context
            {
                get;
            }

            public string Location
            {
                get;
            }

            public override string ToString()
            {
                return Location;
            }

            /// <summary>
            /// Reads the raw text of a file that failed to deserialize and searches it for an Id
            /// attribute and a Name element, so an error can still identify the object;
            /// File.ReadAllText can throw if the file cannot be read.
            /// </summary>
            private void ReadCorruptedXml(string filePath, out Guid id, out string name)
            {
                id = Guid.Empty;
                name = null;
                var xml = File.ReadAllText(filePath);
                if (id == Guid.Empty)
                    Guid.TryParse(StringHelper.FindEnclosedText(xml, " Id=\"", "\""), out id);
                if (name == null)
                    name = StringHelper.FindEnclosedText(xml, "<Name>", "</Name>");
            }

            /// <summary>
            /// Carries whatever could be recovered from a failed load: Id stays Guid.Empty and Name
            /// stays null when no copy of the file contained them.
            /// </summary>
            protected struct MetadataLoadError
            {
                public Guid Id;
                public string Name;
                public Exception Exception;
            }

            /// <summary>
            /// AllowBackup permits falling back to the ".bak" file; MustExist makes a missing main
            /// file count as a failure instead of NotFound.
            /// </summary>
            [Flags]
            protected enum MetadataLoadOptions
            {
                None,
                AllowBackup = 1 << 0,
                MustExist = 1 << 1
            }

            /// <summary>
            /// Loaded, LoadedTemporary and LoadedBackup tell which copy supplied the data; NotFound
            /// is returned only when no load attempt failed and the main file is absent.
            /// </summary>
            protected enum MetadataLoadStatus
            {
                NotFound,
                Loaded,
                LoadedTemporary,
                LoadedBackup,
                Failed
            }

            /// <summary>
            /// Tries the main file, then "&lt;path&gt;.tmp" (always, whatever the options), then
            /// "&lt;path&gt;.bak" (only with AllowBackup), returning the first copy that
            /// deserializes. Exceptions outside the catch filters propagate to the caller
            /// unchanged. Example: with MustExist and only "Job.xml.tmp" present, the main load
            /// throws FileNotFoundException, which is caught, and the ".tmp" copy is returned as
            /// LoadedTemporary.
            /// </summary>
            protected MetadataLoadStatus TryLoadMetadata<T>(string filePath, MetadataLoadOptions options, out T metadata, out MetadataLoadError error) where T : class
            {
                metadata = null;
                error = default(MetadataLoadError);
                Exception exception = null;

                // With MustExist the load is attempted even when the file is absent, so the
                // resulting FileNotFoundException is recorded and the method can no longer return
                // NotFound.
                if (options.HasFlag(MetadataLoadOptions.MustExist) || File.Exists(filePath))
                {
                    // Only decoding errors, a missing file, and XML parse errors (wrapped by the
                    // serializer in InvalidOperationException) fall through to the next copy; any
                    // other I/O error is thrown.
                    try
                    {
                        metadata = XmlSerialization.LoadObjectFromXmlFile<T>(filePath);
                        return MetadataLoadStatus.Loaded;
                    }
                    catch (Exception e) when (e is DecoderFallbackException || e is FileNotFoundException || e is InvalidOperationException && e.InnerException is System.Xml.XmlException)
                    {
                        exception = e;
                    }
                }

                // The ".tmp" copy is tried without any option flag; only XML parse errors are
                // caught here, so an unreadable ".tmp" file throws.
                var temporaryFilePath = filePath + ".tmp";
                if (File.Exists(temporaryFilePath))
                {
                    try
                    {
                        metadata = XmlSerialization.LoadObjectFromXmlFile<T>(temporaryFilePath);
                        return MetadataLoadStatus.LoadedTemporary;
                    }
                    catch (InvalidOperationException e) when (e.InnerException is System.Xml.XmlException)
                    {
                        exception = e;
                    }
                }

                // A ".bak" file is consulted only when the caller allows it, for example storage,
                // driver configuration, device and queue metadata but not job or driver definition
                // metadata.
                var backupFilePath = filePath + ".bak";
                if (options.HasFlag(MetadataLoadOptions.AllowBackup) && File.Exists(backupFilePath))
                {
                    try
                    {
                        metadata = XmlSerialization.LoadObjectFromXmlFile<T>(backupFilePath);
                        return MetadataLoadStatus.LoadedBackup;
                    }
                    catch (InvalidOperationException e) when (e.InnerException is System.Xml.XmlException)
                    {
                        exception = e;
                    }
                }

                // Reached when every attempt failed or was skipped; a recorded exception or an
                // existing main file both mean Failed rather than NotFound.
                if (exception == null && !File.Exists(filePath))
                    return MetadataLoadStatus.NotFound;

                // The identity is gathered from the main file first, and only the still-missing
                // parts are filled in from the ".tmp" and then the ".bak" file, which are read
                // here even if AllowBackup was not set.
                var id = Guid.Empty;
                string name = null;
                if (File.Exists(filePath))
                {
                    ReadCorruptedXml(filePath, out id, out name);
                }

                if (id == Guid.Empty || name == null)
                {
                    if (File.Exists(temporaryFilePath))
                    {
                        ReadCorruptedXml(temporaryFilePath, out var tempId, out var tempName);
                        if (id == Guid.Empty)
                            id = tempId;
                        if (name == null)
                            name = tempName;
                    }
                }

                if (id == Guid.Empty || name == null)
                {
                    if (File.Exists(backupFilePath))
                    {
                        ReadCorruptedXml(backupFilePath, out var tempId, out var tempName);
                        if (id == Guid.Empty)
                            id = tempId;
                        if (name == null)
                            name = tempName;
                    }
                }

                // Exception may be null here, for example when the main file exists but every
                // attempt was skipped by a race with another writer.
                error = new MetadataLoadError
                {
                    Id = id,
                    Name = name,
                    Exception = exception
                };
                return MetadataLoadStatus.Failed;
            }

            /// <summary>
            /// Writes through the shared save options, whose Attempts and AttemptDelay come from
            /// Configuration and whose FlushToDisk comes from the StorageFileSystem constructor.
            /// </summary>
            protected void SaveMetadata(string path, object metadata)
            {
                XmlSerialization.SaveObjectToXmlFile(path, metadata, Context.SaveMetadataOptions);
            }

            protected void DeleteMetadata(string path)
            {
                FileHelper.DeleteSafely(path);
            }
        }

        /// <summary>
        /// An entity that is a file with metadata.
        /// </summary>
        private abstract class FileEntity : EntityBase
        {
            protected FileEntity(EntityContext context, string location)
                : base(context, location)
            {
            }

            /// <summary>
            /// For file entities the location is the metadata file itself, so deleting the metadata
            /// deletes the entity.
            /// </summary>
            public override void Delete()
            {
                DeleteMetadata(Location);
            }
        }

        /// <summary>
        /// An entity that is a directory with an optional metadata file.
        /// </summary>
        private abstract class DirectoryEntity : EntityBase
        {
            protected DirectoryEntity(EntityContext context, string location)
                : base(context, location)
            {
            }

            /// <summary>
            /// Creates a unique subdirectory in a given location.
            /// </summary>
            /// <returns>The path of the created subdirectory.</returns>
            internal string CreateUniqueSubdirectory()
            {
                // Tries indexes 0, 1, 2 and so on, without an upper bound, converting each to a
                // name; the first name whose directory this call actually creates wins, so
                // concurrent callers never share a subdirectory.
                for (var i = 0; ; ++i)
                {
                    var subdirectory = Path.Combine(Location, StringHelper.IndexToBase36(i));

                    // Access-denied errors (native code 5) are retried with waits of 0, 100, …,
                    // 900 ms, 4.5 s in total; on the eleventh failure the filter no longer matches
                    // and the Win32Exception propagates.
                    for (var tryCount = 0; ; ++tryCount)
                    {
                        try
                        {
                            if (DirectoryEx.CreateOnce(subdirectory) == CreateDirectoryResult.Created)
                                return subdirectory;
                            // Any result other than Created means the name is taken, so the inner
                            // retry loop ends and the outer loop moves to the next index.
                            break;
                        }
                        catch (Win32Exception e) when (e.NativeErrorCode == 5 && tryCount < 10)
                        {
                            // Access denied. This might be caused by a previous process still accessing the new directory content.
                            Thread.Sleep(tryCount * 100);
                        }
                        catch (Win32Exception e) when (e.NativeErrorCode == 267)
                        {
                            // (Network path) Directory name is invalid. Try the next name.
                            break;
                        }
                    }
                }
            }

            /// <summary>
            /// Gets the path of a subdirectory.
            /// </summary>
            public string GetSubdirectory(string name, FileAccess access)
            {
                // Read access only builds the path and does not check that the directory exists;
                // Write access creates it, which is a no-op if it is already there.
                var subdirectory = Path.Combine(Location, name);
                if (access.HasFlag(FileAccess.Write))
                    Directory.CreateDirectory(subdirectory);
                return subdirectory;
            }

            /// <summary>
            /// Trims all files in a subdirectory to zero size without deleting the directory and its subdirectories.
            /// </summary>
            public void DeleteSubdirectory(string name)
            {
                // Read access keeps this from creating the directory just to clear it; when the
                // subdirectory is absent nothing happens.
                var subdirectory = GetSubdirectory(name, FileAccess.Read);
                if (Directory.Exists(subdirectory))
                    Utilities.TrimFilesToZeroSize(subdirectory);
            }

            /// <summary>
            /// Removes the whole directory tree recursively; derived classes remove their metadata
            /// file before calling this.
            /// </summary>
            public override void Delete()
            {
                if (Directory.Exists(Location))
                    Directory.Delete(Location, true);
            }
        }

        /// <summary>
        /// Represents a storage folder.
        /// </summary>
        private sealed class StorageEntity : DirectoryEntity
        {
            /// <summary>
            /// Also used for ".bak" and ".tmp" siblings, which GetMetadataFilePaths lists so
            /// MoveToJunk can move them too.
            /// </summary>
            private const string MetadataFileName = "Storage.xml";

            public StorageEntity(EntityContext context, string location)
                : base(context, location)
            {
            }

            public Version LastAccessByVersion
            {
                get;
                private set;
            }

            private string GetMetadataPath()
            {
                return Path.Combine(Location, MetadataFileName);
            }

            /// <summary>
            /// Lists the main, ".bak" and ".tmp" paths whether or not the files exist; callers
            /// check existence.
            /// </summary>
            public IEnumerable<string> GetMetadataFilePaths()
            {
                yield return GetMetadataPath();
                yield return GetMetadataPath() + ".bak";
                yield return GetMetadataPath() + ".tmp";
            }

            /// <summary>
            /// Gets the metadata describing a new storage.
            /// </summary>
            public static StorageInformationPO GetDefaultMetadata()
            {
                // Every call creates a fresh storage Id and MachineId, so replacing the storage
                // metadata with these defaults gives it a new identity.
                return new StorageInformationPO
                {
                    Id = Guid.NewGuid(),
                    Format = StorageFormat,
                    MachineId = Guid.NewGuid(),
                    LastAccessByVersion = Configuration.ServerVersion.ToString()
                };
            }

            /// <summary>
            /// T must be StorageInformationPO, otherwise the final cast throws
            /// InvalidCastException. The result is saved back whenever it was created or repaired,
            /// so after this call a Storage.xml file reflects the current server version and has a
            /// machine ID.
            /// </summary>
            public override T LoadMetadata<T>()
            {
                StorageInformationPO metadata;
                var storagePath = GetMetadataPath();
                var hasChanges = false;
                // A missing file is allowed here and leads to a new default storage; corrupted
                // files raise CorruptedStorageException carrying whatever Id and Name could be
                // recovered.
                var status = TryLoadMetadata(storagePath, MetadataLoadOptions.AllowBackup, out metadata, out var error);
                switch (status)
                {
                    case MetadataLoadStatus.Failed:
                        throw new CorruptedStorageException(CorruptedStorageException.ObjectType.Storage, error.Id, error.Name, error.Exception);

                    case MetadataLoadStatus.Loaded:
                    case MetadataLoadStatus.LoadedTemporary:
                    case MetadataLoadStatus.LoadedBackup:
                        // Only the exact StorageFormat value is accepted; a storage written in any
                        // other format is refused rather than converted.
                        if (metadata.Format != StorageFormat)
                            throw new StorageException("Unsupported storage format.");

                        // An empty machine ID gets a new one and is persisted, so the ID stays
                        // stable from then on.
                        if (metadata.MachineId == Guid.Empty)
                        {
                            metadata.MachineId = Guid.NewGuid();
                            hasChanges = true;
                        }

                        if (!Version.TryParse(metadata.LastAccessByVersion, out var lastVersion) || lastVersion != Configuration.ServerVersion)
                        {
                            metadata.LastAccessByVersion = Configuration.ServerVersion.ToString();
                            hasChanges = true;
                        }
                        LastAccessByVersion = lastVersion ?? new Version(0, 0, 0, 0);

                        break;
                    // The default metadata is saved immediately so the storage file exists from
                    // the first start on.
                    case MetadataLoadStatus.NotFound:
                        metadata = GetDefaultMetadata();
                        hasChanges = true;
                        break;
                    default:
                        throw new LogicErrorException("Unexpected metadata load status.");
                }

                if (hasChanges)
                    SaveMetadata(metadata);

                return (T)(object)metadata;
            }

            public override void SaveMetadata(object metadata)
            {
                SaveMetadata(GetMetadataPath(), metadata);
            }
        }

        /// <summary>
        /// Represents a driver.
        /// </summary>
        private sealed class DriverEntity : FileEntity
        {
            /// <summary>
            /// The driver definition lives in "Drv_&lt;id&gt;.xml" and its configuration in
            /// "DrvCfg_&lt;id&gt;.xml", both directly in the storage directory; the "Drv_*.xml"
            /// search pattern does not match configuration files, whose prefix continues with "Cfg"
            /// instead of an underscore.
            /// </summary>
            private const string MetadataFileNamePrefix = "Drv_";
            private const string ConfigurationFileNamePrefix = "DrvCfg_";
            private readonly string _configurationFilePath;

            /// <summary>
            /// Initializes the object for an existing driver with a known metadata path.
            /// </summary>
            private DriverEntity(EntityContext context, string location)
                : base(context, location)
            {
                // Derives the driver ID from the metadata file name; Guid.Parse throws
                // FormatException if the text after "Drv_" is not a GUID, which for enumerated
                // files happens while the sequence is being iterated.
                _configurationFilePath = Path.Combine(Path.GetDirectoryName(location), FormatConfigurationFileName(GetIdFromMetadataPath(location)));
            }

            /// <summary>
            /// Initializes the driver for a known driver ID.
            /// </summary>
            public DriverEntity(StorageEntity storage, Guid driverId)
                : base(storage.Context, Path.Combine(storage.Location, string.Format(CultureInfo.InvariantCulture, MetadataFileNamePrefix + "{0}.xml", driverId)))
            {
                // The Guid is formatted in its default hyphenated form, the same form
                // GetIdFromMetadataPath parses back.
                _configurationFilePath = Path.Combine(storage.Location, FormatConfigurationFileName(driverId));
            }

            private static Guid GetIdFromMetadataPath(string path)
            {
                return Guid.Parse(Path.GetFileNameWithoutExtension(path).Substring(MetadataFileNamePrefix.Length));
            }

            private static string FormatConfigurationFileName(Guid driverId)
            {
                return string.Format(CultureInfo.InvariantCulture, ConfigurationFileNamePrefix + "{0}.xml", driverId);
            }

            /// <summary>
            /// The requested type selects the file: DriverPO reads the definition, any other type
            /// reads the configuration, which is returned as a DriverConfigurationPO and must match
            /// T.
            /// </summary>
            public override T LoadMetadata<T>()
            {
                if (typeof(T) == typeof(DriverPO))
                    return (T)(object)LoadDefinition();
                else
                    return (T)(object)LoadConfiguration();
            }

            private DriverPO LoadDefinition()
            {
                DriverPO metadata;
                // The definition must exist and has no ".bak" fallback; a missing file therefore
                // ends as a CorruptedStorageException of type Driver.
                var status = TryLoadMetadata(Location, MetadataLoadOptions.MustExist, out metadata, out var error);
                switch (status)
                {
                    case MetadataLoadStatus.Loaded:
                    case MetadataLoadStatus.LoadedTemporary:
                    case MetadataLoadStatus.LoadedBackup:
                        // Validation may report warnings through the trace log; the definition is
                        // still returned after warnings.
                        Configuration.ValidateDriverDefinition(metadata, warning => Trace.TraceWarning(warning));
                        break;
                    case MetadataLoadStatus.Failed:
                        // When no ID could be recovered from any copy, the ID from the file name
                        // is used so the exception still identifies the driver.
                        if (error.Id == Guid.Empty)
                            error.Id = GetIdFromMetadataPath(Location);
                        throw new CorruptedStorageException(CorruptedStorageException.ObjectType.Driver, error.Id, error.Name, error.Exception);
                    default:
                        throw new LogicErrorException("Unexpected metadata load status.");
                }
                return metadata;
            }

            private DriverConfigurationPO LoadConfiguration()
            {
                DriverConfigurationPO metadata;
                // The configuration is optional: without any copy the status is NotFound and the
                // method returns null.
                var status = TryLoadMetadata(_configurationFilePath, MetadataLoadOptions.AllowBackup, out metadata, out var error);
                switch (status)
                {
                    case MetadataLoadStatus.Loaded:
                    case MetadataLoadStatus.LoadedTemporary:
                    case MetadataLoadStatus.LoadedBackup:
                    case MetadataLoadStatus.NotFound:
                        break;
                    default:
                        throw new LogicErrorException("Unexpected metadata load status.");
                }
                return metadata;
            }

            public override void SaveMetadata(object metadata)
            {
                // The object type decides which of the two files is written, mirroring
                // LoadMetadata.
                if (metadata is DriverPO)
                {
                    SaveMetadata(Location, metadata);
                }
                else
                {
                    // Driver configuration may be saved even when the definition is missing.
                    SaveMetadata(_configurationFilePath, metadata);
                }
            }

            public override void Delete()
            {
                // The configuration file is removed before the definition file held in Location.
                DeleteMetadata(_configurationFilePath);
                base.Delete();
            }

            public static IEnumerable<DriverEntity> Enumerate(StorageEntity storage)
            {
                // Only the top level of the storage directory is searched; the sequence is lazy
                // and re-reads the directory each time it is enumerated.
                var files = Directory.EnumerateFiles(storage.Location, MetadataFileNamePrefix + @"*.xml", SearchOption.TopDirectoryOnly);
                return files.Select(file => new DriverEntity(storage.Context, file));
            }
        }

        /// <summary>
        /// Represents a device.
        /// </summary>
        private sealed class DeviceEntity : FileEntity
        {
            private const string MetadataFileNamePrefix = "Dev_";

            /// <summary>
            /// Used only by Enumerate, where the location is an existing "Dev_&lt;id&gt;.xml" path.
            /// </summary>
            private DeviceEntity(EntityContext context, string location)
                : base(context, location)
            {
            }

            /// <summary>
            /// Builds the path only; no file exists until metadata is committed.
            /// </summary>
            public DeviceEntity(StorageEntity storage, Guid deviceId)
                : base(storage.Context, Path.Combine(storage.Location, string.Format(CultureInfo.InvariantCulture, MetadataFileNamePrefix + "{0}.xml", deviceId)))
            {
            }

            public override T LoadMetadata<T>()
            {
                DevicePO metadata;
                // Device metadata must exist and may come from the ".bak" copy.
                var status = TryLoadMetadata(Location, MetadataLoadOptions.AllowBackup | MetadataLoadOptions.MustExist, out metadata, out var error);
                switch (status)
                {
                    case MetadataLoadStatus.Loaded:
                    case MetadataLoadStatus.LoadedTemporary:
                    case MetadataLoadStatus.LoadedBackup:
                        break;
                    case MetadataLoadStatus.Failed:
                        // Falls back to the ID encoded in the file name when none could be
                        // recovered from the file contents; Guid.Parse throws if that name part is
                        // not a GUID.
                        if (error.Id == Guid.Empty)
                            error.Id = Guid.Parse(Path.GetFileNameWithoutExtension(Location).Substring(MetadataFileNamePrefix.Length));
                        throw new CorruptedStorageException(CorruptedStorageException.ObjectType.Device, error.Id, error.Name, error.Exception);
                    default:
                        throw new LogicErrorException("Unexpected metadata load status.");
                }
                return (T)(object)metadata;
            }

            public override void SaveMetadata(object metadata)
            {
                SaveMetadata(Location, metadata);
            }

            /// <summary>
            /// Lazy enumeration of "Dev_*.xml" files at the top level of the storage directory.
            /// </summary>
            public static IEnumerable<DeviceEntity> Enumerate(StorageEntity storage)
            {
                var files = Directory.EnumerateFiles(storage.Location, MetadataFileNamePrefix + @"*.xml", SearchOption.TopDirectoryOnly);
                return files.Select(file => new DeviceEntity(storage.Context, file));
            }
        }

        /// <summary>
        /// Represents a queue.
        /// </summary>
        private sealed class QueueEntity : DirectoryEntity
        {
            /// <summary>
            /// Each queue is a subdirectory of the storage directory containing Queue.xml, its job
            /// subdirectories, optional Logs, and replica directories named by job GUID.
            /// </summary>
            private const string MetadataFileName = "Queue.xml";

            public QueueEntity(EntityContext context, string location)
                : base(context, location)
            {
            }

            /// <summary>
            /// Creates the queue directory on disk at once under a generated unique name; Queue.xml
            /// is written only on SaveMetadata.
            /// </summary>
            public QueueEntity(StorageEntity storage)
                : base(storage.Context, storage.CreateUniqueSubdirectory())
            {
            }

            private string GetMetadataPath()
            {
                return Path.Combine(Location, MetadataFileName);
            }

            public override T LoadMetadata<T>()
            {
                QueuePO metadata;
                // Queue metadata must exist and may come from ".tmp" or ".bak"; otherwise a
                // CorruptedStorageException of type Queue is thrown.
                var status = TryLoadMetadata(GetMetadataPath(), MetadataLoadOptions.AllowBackup | MetadataLoadOptions.MustExist, out metadata, out var error);
                switch (status)
                {
                    case MetadataLoadStatus.Loaded:
                    case MetadataLoadStatus.LoadedTemporary:
                    case MetadataLoadStatus.LoadedBackup:
                        break;
                    case MetadataLoadStatus.Failed:
                        throw new CorruptedStorageException(CorruptedStorageException.ObjectType.Queue, error.Id, error.Name, error.Exception);
                    default:
                        throw new LogicErrorException("Unexpected metadata load status.");
                }
                return (T)(object)metadata;
            }

            public override void SaveMetadata(object metadata)
            {
                SaveMetadata(GetMetadataPath(), metadata);
            }

            /// <summary>
            /// The metadata file is removed first; if the recursive delete then fails, the
            /// directory remains without Queue.xml and loading it later ends as a
            /// CorruptedStorageException unless a ".tmp" or ".bak" copy remains.
            /// </summary>
            public override void Delete()
            {
                DeleteMetadata(GetMetadataPath());
                base.Delete();
            }

            private static bool TryGetRemoteJobId(string remoteJobDirectory, out Guid jobId)
            {
                // A subdirectory counts as replica data when its name parses as a GUID and it
                // contains no Job.xml; job directories get generated names and do contain Job.xml
                // once committed.
                if (Guid.TryParse(Path.GetFileName(remoteJobDirectory), out jobId) && !JobEntity.IsJobLocation(remoteJobDirectory))
                    return true;
                return false;
            }

            /// <summary>
            /// Pairs a replica directory path with the job GUID parsed from its name.
            /// </summary>
            public struct RemoteJobDataDirectory
            {
                public string Path { get; set; }
                public Guid JobId { get; set; }
            }

            /// <summary>
            /// Lazy, top-level only; takes a path rather than an entity so it also serves the
            /// static StorageFileSystem overload.
            /// </summary>
            public static IEnumerable<RemoteJobDataDirectory> GetRemoteJobDataDirectories(string queueDirectory)
            {
                foreach (var d in Directory.EnumerateDirectories(queueDirectory))
                {
                    if (TryGetRemoteJobId(d, out var id))
                        yield return new RemoteJobDataDirectory { Path = d, JobId = id };
                }
            }

            /// <summary>
            /// One ID per replica directory, lazily enumerated from the current directory contents.
            /// </summary>
            public IEnumerable<Guid> GetJobIdsHavingFileBatchReplicas()
            {
                return GetRemoteJobDataDirectories(Location).Select(d => d.JobId);
            }

            public IEnumerable<JobEntity> GetJobs()
            {
                foreach (var d in Directory.EnumerateDirectories(Location))
                {
                    var name = Path.GetFileName(d);
                    // Everything else in the queue directory is yielded as a job, including
                    // directories that have no Job.xml yet.
                    if (!StringComparer.OrdinalIgnoreCase.Equals(name, LogsDirectoryName) && !TryGetRemoteJobId(d, out var id))
                        yield return new JobEntity(Context, d);
                }
            }
        }

        /// <summary>
        /// Represents a job.
        /// </summary>
        private sealed class JobEntity : DirectoryEntity
        {
            /// <summary>
            /// Its presence is what IsJobLocation uses to tell a job directory from a replica
            /// directory.
            /// </summary>
            private const string MetadataFileName = "Job.xml";

            public JobEntity(EntityContext context, string location)
                : base(context, location)
            {
            }

            /// <summary>
            /// Creates the job directory immediately under a generated unique name inside the queue
            /// directory.
            /// </summary>
            public JobEntity(QueueEntity queue)
                : base(queue.Context, queue.CreateUniqueSubdirectory())
            {
            }

            private string GetMetadataPath()
            {
                return Path.Combine(Location, MetadataFileName);
            }

            public override T LoadMetadata<T>()
            {
                JobPO metadata;
                // Job metadata must exist; a ".tmp" copy is accepted but ".bak" is not.
                var status = TryLoadMetadata(GetMetadataPath(), MetadataLoadOptions.MustExist, out metadata, out var error);
                switch (status)
                {
                    case MetadataLoadStatus.Loaded:
                    case MetadataLoadStatus.LoadedTemporary:
                    case MetadataLoadStatus.LoadedBackup:
                        break;
                    case MetadataLoadStatus.Failed:
                        throw new CorruptedStorageException(CorruptedStorageException.ObjectType.Job, error.Id, error.Name, error.Exception);
                    default:
                        throw new LogicErrorException("Unexpected metadata load status.");
                }
                return (T)(object)metadata;
            }

            public override void SaveMetadata(object metadata)
            {
                SaveMetadata(GetMetadataPath(), metadata);
            }

            /// <summary>
            /// Checks only for the main Job.xml, not its ".tmp" or ".bak" siblings.
            /// </summary>
            public static bool IsJobLocation(string location)
            {
                return File.Exists(Path.Combine(location, MetadataFileName));
            }

            /// <summary>
            /// Same order as queues: the metadata file is removed before the directory tree.
            /// </summary>
            public override void Delete()
            {
                DeleteMetadata(GetMetadataPath());
                base.Delete();
            }
        }

        /// <summary>
        /// Written into new storage metadata and required to match exactly when existing metadata
        /// is loaded.
        /// </summary>
        private const int StorageFormat = 3;
        private const string LogsDirectoryName = "Logs";
        /// <summary>
        /// Created and held open without sharing while the server runs; its existence at
        /// construction time is read as a sign of a running server.
        /// </summary>
        private const string LockFileName = "Lock.dat";
        /// <summary>
        /// Null until LockStorage runs and again after Dispose.
        /// </summary>
        private FileStream _lockFile;
        private const string JunkDirectoryName = "Junk";
        /// <summary>
        /// Resolved on the first MoveToJunk call, so each instance creates at most one session
        /// directory, and only when something is junked.
        /// </summary>
        private readonly Lazy<string> _junkDirectory;
        private ServerRunningStatus _serverRunningStatus;
        private readonly EntityContext _entityContext;
        private StorageEntity _storageEntity;
        /// <summary>
        /// Null until ServerRunningStatus is set to StartingUp; MachineId,
        /// TryGetSecurityDescriptor, SetSecurityDescriptor and FilterDriverEnabled depend on it.
        /// </summary>
        private StorageInformationPO _storageMetadata;
        /// <summary>
        /// Guards the in-memory storage metadata together with its save, so concurrent updates
        /// cannot interleave their writes.
        /// </summary>
        private readonly object _storageMetadataLock = new object();

        public StorageFileSystem(string location, bool flushToDisk)
        {
            _junkDirectory = new Lazy<string>(() => CreateJunkDirectoryForCurrentSession(location), LazyThreadSafetyMode.ExecutionAndPublication);
            // The lock file is only tested for existence here, not opened, so construction never
            // takes the lock.
            _serverRunningStatus = File.Exists(Path.Combine(location, LockFileName)) ? ServerRunningStatus.Running : ServerRunningStatus.Unknown;
            // Saves do not keep a ".bak" copy themselves; flushToDisk also decides whether
            // committed file batches are flushed.
            _entityContext = new EntityContext
            {
                SaveMetadataOptions = new XmlSerialization.SaveToFileOptions { AttemptDelay = Configuration.ReplaceFileAttemptDelay, Attempts = Configuration.ReplaceFileAttempts, CreateBackup = false, FlushToDisk = flushToDisk }
            };
            // Only the storage entity is created here; no directory or file is touched.
            _storageEntity = new StorageEntity(_entityContext, location);
        }

        /// <summary>
        /// Releases the lock file handle but leaves the file on disk; only setting the status to
        /// None deletes it.
        /// </summary>
        public void Dispose()
        {
            if (_lockFile != null)
            {
                _lockFile.Dispose();
                _lockFile = null;
            }
        }

        public override string ToString()
        {
            return _storageEntity.Location;
        }

        /// <summary>
        /// Valid only after StartingUp has loaded the storage metadata.
        /// </summary>
        public Guid MachineId => _storageMetadata.MachineId;

        /// <summary>
        /// Creates the Logs directory under the storage location if needed; GetQueueDirectories
        /// excludes it from the queues.
        /// </summary>
        public string GetServerLogDirectory()
        {
            return _storageEntity.GetSubdirectory(LogsDirectoryName, FileAccess.Write);
        }

        public bool TryGetSecurityDescriptor(out SecurityDescriptor securityDescriptor)
        {
            // Both the text and the revision are read under the lock so they always come from the
            // same update.
            lock (_storageMetadataLock)
            {
                if (_storageMetadata.SecurityDescriptor != null)
                {
                    securityDescriptor = new SecurityDescriptor { SddlForm = _storageMetadata.SecurityDescriptor, Revision = _storageMetadata.SecurityDescriptorRevision };
                    return true;
                }
                else
                {
                    securityDescriptor = default(SecurityDescriptor);
                    return false;
                }
            }
        }

        public void SetSecurityDescriptor(SecurityDescriptor securityDescriptor)
        {
            if (securityDescriptor.SddlForm == null)
                throw new ArgumentException("Unspecified SDDL form.");

            lock (_storageMetadataLock)
            {
                // Revisions must strictly increase: with a stored revision of 4, revision 4 is
                // rejected and revision 5 is saved.
                if (securityDescriptor.Revision <= _storageMetadata.SecurityDescriptorRevision)
                    throw new ObsoleteSecurityDescriptorException();

                _storageMetadata.SecurityDescriptor = securityDescriptor.SddlForm;
                _storageMetadata.SecurityDescriptorRevision = securityDescriptor.Revision;
                // Saving inside the lock keeps the file in the same order of updates as the
                // in-memory metadata.
                _storageEntity.SaveMetadata(_storageMetadata);
            }
        }

        /// <summary>
        /// Only the first call opens the file; FileMode.Create creates or truncates it and
        /// FileShare.None makes other opens fail while it is held.
        /// </summary>
        private void LockStorage()
        {
            if (_lockFile == null)
            {
                var lockFilePath = Path.Combine(_storageEntity.Location, LockFileName);
                // Ensures the storage directory exists, since the lock is taken before any
                // metadata has been written.
                Directory.CreateDirectory(Path.GetDirectoryName(lockFilePath));
                _lockFile = File.Open(lockFilePath, FileMode.Create, FileAccess.Write, FileShare.None);
            }
        }

        ServerRunningStatus IStorage.ServerRunningStatus
        {
            get
            {
                return _serverRunningStatus;
            }
            set
            {
                // The new status is stored only after the switch, so a failing transition leaves
                // the previous status in place.
                switch (value)
                {
                    // The lock is taken before the storage metadata is read or rewritten; loading
                    // also creates default metadata for a new storage.
                    case ServerRunningStatus.StartingUp:
                        LockStorage();
                        _storageMetadata = GetMetadata<StorageInformationPO>(_storageEntity);
                        // Copied from the storage entity after loading, so it holds the version
                        // that last used the storage before this run.
                        LastAccessByServerVersion = _storageEntity.LastAccessByVersion;
                        break;
                    // Closing and deleting the lock file means a later construction starts with
                    // status Unknown instead of Running.
                    case ServerRunningStatus.None:
                        _lockFile.Close();
                        File.Delete(_lockFile.Name);
                        break;
                    // These states change only the reported status; the lock stays held.
                    case ServerRunningStatus.Running:
                    case ServerRunningStatus.ShuttingDown:
                        break;
                    default:
                        throw new ArgumentException("Unexpected status: " + value);
                }
                _serverRunningStatus = value;
            }
        }

        /// <summary>
        /// Remains null until the status is set to StartingUp.
        /// </summary>
        public Version LastAccessByServerVersion
        {
            get;
            private set;
        }

        bool IStorage.FilterDriverEnabled
        {
            get
            {
                // Read without the lock, as a single field of the loaded metadata.
                return _storageMetadata.FilterDriverEnabled;
            }
            set
            {
                lock (_storageMetadataLock)
                {
                    // The file is rewritten only when the value actually changes.
                    if (_storageMetadata.FilterDriverEnabled != value)
                    {
                        _storageMetadata.FilterDriverEnabled = value;
                        _storageEntity.SaveMetadata(_storageMetadata);
                    }
                }
            }
        }

        /// <summary>
        /// Gets the path of the junk directory.
        /// </summary>
        public static string GetJunkDirectory(string storageLocation)
        {
            return Path.Combine(storageLocation, JunkDirectoryName);
        }

        /// <summary>
        /// Creates a new junk directory for the current server session.
        /// </summary>
        /// <remarks>
        /// When the whole storage or part of it is deleted, it is best to not delete the directories permanently but move them to a junk directory.
        /// This helps to resolve conflicts with other threads or processes enumerating the storage content. Any errors deleting the directories
        /// might cause those enumerations to fail. Also, the directory deletion might be non atomic. The move operation, however, should be atomic and safe.
        /// </remarks>
        private static string CreateJunkDirectoryForCurrentSession(string storageLocation)
        {
            // All sessions share one Junk directory under the storage location, with one
            // subdirectory per session.
            var subdirectory = GetJunkDirectory(storageLocation);
            Directory.CreateDirectory(subdirectory);

            // If a directory with the current timestamp name already exists, the loop retries with
            // a newer timestamp until it creates one itself.
            for (;;)
            {
                // Use the current timestamp as the session directory name.
                var sessionSubdirectory = Path.Combine(subdirectory, Utilities.DateTimeToFileName(DateTime.Now));

                // Atomically create the directory.
                if (DirectoryEx.CreateOnce(sessionSubdirectory) == CreateDirectoryResult.Created)
                    return sessionSubdirectory;
            }
        }

        /// <summary>
        /// Moves an entity to the junk directory for the current server session including all metadata files. The directory or files are removed only when the server is restarted.
        /// </summary>
        public void MoveToJunk(IStorageEntity entity)
        {
            // A null entity means the storage itself.
            if (entity == null)
                entity = _storageEntity;

            var path = ((EntityBase)entity).Location;
            // Strips the storage location and the separator after it; for example "D:\S\3\0" under
            // "D:\S" becomes "3\0", and the storage itself becomes an empty path.
            var relativePath = path.Substring(_storageEntity.Location.Length);
            if (relativePath.Length > 0)
                relativePath = relativePath.Substring(1);
            // The relative layout is kept inside the session directory, so "3\0" ends up as
            // "<session>\3\0".
            var newPath = Path.Combine(_junkDirectory.Value, relativePath);

            // Creates the parent of the target, such as "<session>\3" for a job, because the move
            // operations need an existing parent.
            Directory.CreateDirectory(Path.GetDirectoryName(newPath));

            // For the storage itself only its metadata files go to junk; devices, drivers, queues
            // and other content remain in place.
            if (entity == _storageEntity)
            {
                // newPath is the session directory here, since the relative path is empty.
                foreach (var metadataFilePath in _storageEntity.GetMetadataFilePaths())
                {
                    if (File.Exists(metadataFilePath))
                        File.Move(metadataFilePath, Path.Combine(newPath, Path.GetFileName(metadataFilePath)));
                }

                // The storage object must exist at all times.
                _storageEntity.SaveMetadata(StorageEntity.GetDefaultMetadata());
            }
            else if (entity is DirectoryEntity)
            {
                // Moves the whole directory tree, metadata included, in one operation.
                Directory.Move(path, newPath);
            }
            else
            {
                // Moves the single file at Location; a driver's separate configuration file and
                // any ".tmp" or ".bak" siblings stay where they are.
                File.Move(path, newPath);
            }
        }

        /// <summary>
        /// The entity must be one created by this class; other IStorageEntity implementations fail
        /// the cast.
        /// </summary>
        public T GetMetadata<T>(IStorageEntity entity) where T : class
        {
            return ((EntityBase)entity).LoadMetadata<T>();
        }

        /// <summary>
        /// Delegates to the entity, whose type decides the target file; for drivers the metadata
        /// type selects the definition or configuration file.
        /// </summary>
        public void Commit(IStorageEntity entity, object metadata)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));
            if (metadata == null)
                throw new ArgumentNullException(nameof(metadata));

            ((EntityBase)entity).SaveMetadata(metadata);
        }

        /// <summary>
        /// Removes the entity in place, unlike MoveToJunk, which moves it to the session's junk
        /// directory.
        /// </summary>
        public void Delete(IStorageEntity entity)
        {
            if (entity == null)
                throw new ArgumentNullException(nameof(entity));
            ((EntityBase)entity).Delete();
        }

        /// <summary>
        /// Returns a handle with a computed path; nothing is written until Commit.
        /// </summary>
        public IStorageEntity AddDevice(Guid deviceId)
        {
            return new DeviceEntity(_storageEntity, deviceId);
        }

        public IEnumerable<IStorageEntity> GetDevices()
        {
            return DeviceEntity.Enumerate(_storageEntity);
        }

        /// <summary>
        /// Returns a handle only; the driver's files appear when Commit saves its definition or
        /// configuration.
        /// </summary>
        public IStorageEntity AddDriver(Guid driverId)
        {
            return new DriverEntity(_storageEntity, driverId);
        }

        public IEnumerable<IStorageEntity> GetDrivers()
        {
            return DriverEntity.Enumerate(_storageEntity);
        }

        /// <summary>
        /// Creates the queue directory at once under a generated unique name; Queue.xml appears
        /// only on Commit.
        /// </summary>
        public IStorageEntity AddQueue(Guid queueId)
        {
            return new QueueEntity(_storageEntity);
        }

        public IEnumerable<IStorageEntity> GetQueues()
        {
            // Every directory yielded by GetQueueDirectories becomes a queue entity, whether or
            // not it contains Queue.xml.
            return GetQueueDirectories(_storageEntity.Location).Select(d => new QueueEntity(_entityContext, d));
        }

        /// <summary>
        /// The entity must be a directory entity; the Logs directory is created on demand and
        /// skipped when listing jobs.
        /// </summary>
        public string GetQueueLogDirectory(IStorageEntity queueEntity)
        {
            return ((DirectoryEntity)queueEntity).GetSubdirectory(LogsDirectoryName, FileAccess.Write);
        }

        /// <summary>
        /// Enumerates all directories in a given directory except the junk and logs directories.
        /// </summary>
        public static IEnumerable<string> GetQueueDirectories(string storageDirectory)
        {
            // Lazy, top-level only; the name comparisons ignore case.
            foreach (var d in Directory.EnumerateDirectories(storageDirectory))
            {
                // Do not return the junk directory as a queue directory.
                var name = Path.GetFileName(d);
                if (!StringComparer.OrdinalIgnoreCase.Equals(name, JunkDirectoryName) && !StringComparer.OrdinalIgnoreCase.Equals(name, LogsDirectoryName))
                    yield return d;
            }
        }

        /// <summary>
        /// The job directory is created at once inside the queue under a generated unique name, not
        /// one derived from an ID.
        /// </summary>
        public IStorageEntity AddJob(IStorageEntity queueEntity, Guid jobId)
        {
            return new JobEntity((QueueEntity)queueEntity);
        }

        public IEnumerable<IStorageEntity> GetJobs(IStorageEntity queueEntity)
        {
            return ((QueueEntity)queueEntity).GetJobs();
        }

        /// <summary>
        /// Each file batch is a job subdirectory named by the batch GUID in its default hyphenated
        /// form; with read access the directory may not exist.
        /// </summary>
        public string GetFileBatchDirectory(IStorageEntity jobEntity, Guid fileBatchId, FileAccess access)
        {
            return ((JobEntity)jobEntity).GetSubdirectory(fileBatchId.ToString(), access);
        }

        public void CommitFileBatch(IStorageEntity jobEntity, Guid fileBatchId, CancellationToken cancellationToken)
        {
            // Flushing happens only when the storage was opened with flushToDisk; write access
            // ensures the directory exists before flushing.
            if (_entityContext.SaveMetadataOptions.FlushToDisk)
                StreamHelper.FlushDirectoryToDisk(GetFileBatchDirectory(jobEntity, fileBatchId, FileAccess.Write), cancellationToken);
        }

        /// <summary>
        /// Clears the batch's files without removing the directory, unlike DeleteFileBatchReplicas.
        /// </summary>
        public void DeleteFileBatch(IStorageEntity jobEntity, Guid fileBatchId)
        {
            ((JobEntity)jobEntity).DeleteSubdirectory(fileBatchId.ToString());
        }

        /// <summary>
        /// Returns only the paths, dropping the parsed job IDs.
        /// </summary>
        public static IEnumerable<string> GetRemoteJobDataDirectories(string queueDirectory)
        {
            return QueueEntity.GetRemoteJobDataDirectories(queueDirectory).Select(d => d.Path);
        }

        /// <summary>
        /// Replicas live at "&lt;queue&gt;\&lt;jobId&gt;\&lt;fileBatchId&gt;", and the GUID-named
        /// job directory is what marks it as replica data rather than a job.
        /// </summary>
        public string GetFileBatchReplicaDirectory(IStorageEntity queueEntity, Guid jobId, Guid fileBatchId, FileAccess access)
        {
            return ((QueueEntity)queueEntity).GetSubdirectory(Path.Combine(jobId.ToString(), fileBatchId.ToString()), access);
        }

        /// <summary>
        /// Follows the same flush rule as CommitFileBatch, for the replica directory.
        /// </summary>
        public void CommitFileBatchReplica(IStorageEntity queueEntity, Guid jobId, Guid fileBatchId, CancellationToken cancellationToken)
        {
            if (_entityContext.SaveMetadataOptions.FlushToDisk)
                StreamHelper.FlushDirectoryToDisk(GetFileBatchReplicaDirectory(queueEntity, jobId, fileBatchId, FileAccess.Write), cancellationToken);
        }

        public void DeleteFileBatchReplicas(IStorageEntity queueEntity, Guid jobId)
        {
            // Read access avoids creating the directory only to delete it; all replicas of the job
            // are removed recursively, directory included.
            var dir = ((QueueEntity)queueEntity).GetSubdirectory(jobId.ToString(), FileAccess.Read);
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
        }

        /// <summary>
        /// The entity must be a queue entity; the IDs come from the names of its replica
        /// directories.
        /// </summary>
        public IEnumerable<Guid> GetJobIdsHavingFileBatchReplicas(IStorageEntity queueEntity)
        {
            return ((QueueEntity)queueEntity).GetJobIdsHavingFileBatchReplicas();
        }
    }
}
