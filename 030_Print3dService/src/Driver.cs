/*
 * Represents an installed driver built from its persisted DriverPO. It derives a class (extension,
 * device monitor or function) from a property or from its supported printers, orders drivers by
 * that class, checks API and device support, and checks that its DLL files exist. A per-driver
 * DriverConfigurationPO, holding an enabled flag plus sorted exclusion lists of driver and queue
 * IDs, is read lazily from storage metadata, cached, and rewritten by UpdateConfiguration under
 * the inherited write lock. ToDto, ToRuntimeInformation and GetPersistentState project the same
 * fields into the shapes other code consumes.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;
using DriverWrapperContracts;
using Nordeno.Collections;
using Nordeno.CodeMaintenance;
using Zendeno;

namespace Print3dService
{
    internal sealed class Driver : PersistentObjectBase<DriverPO>
    {
        //
        // The load order is set by the class and is the reason this class is sortable. Some drivers expects the Load
        // Order to be base by class. This means a first loaded extension might make services available to any other
        // driver (provided it is published in the proper appdomain). 
        //
        // NOTE: Do not expose this field. You can compare drivers using the LoadOrderComparer.
        //
        private static readonly ImmutableArray<Guid> _loadOrderByClass = ImmutableArray.Create
        (
            //
            // Extension always loads FIRST.
            //

            KnownDriverClass.Extension,

            //
            // DeviceMonitors always go before other drivers because drivers
            // generally can't print / do much useful without an attached printer.
            //

            KnownDriverClass.DeviceMonitor,

            //
            // Function drivers must be last since dependant on CONTAINERS being loaded
            // (they import them instead of locate them.)
            //

            KnownDriverClass.Function
        );

        //
        // Dependant on the LoadOrder by class.
        //

        public static IComparer<Driver> LoadOrderComparer { get; } = new LambdaComparer<Driver>((a, b) =>
        {
            // Compares positions in _loadOrderByClass: extension 0, device monitor 1, function 2.
            // A class not in the array gets -1 from IndexOf and sorts first. Equal positions fall
            // back to Id, so the order is total and repeatable.
            var result = a.GetLoadOrderIndex().CompareTo(b.GetLoadOrderIndex());
            if (result == 0)
                result = a.Id.CompareTo(b.Id);
            return result;
        });

        private readonly string _name;
        private readonly string _driverDll;
        private readonly string _monitorDll;
        private readonly string _userDriverDll;

        private readonly string _provider;
        private readonly string _version;
        private readonly DateTime _date;

        /// <summary>
        /// Parsed from the PO's SupportedApi string; GetPersistentState turns it back into a
        /// string.
        /// </summary>
        private readonly IEnumerable<Version> _supportedApi;
        private readonly PrinterPO[] _supportedPrinters;

        private readonly PropertyPO[] _properties;

        /// <summary>
        /// Lazily loaded and cached by LoadConfigurationOnce; replaced by UpdateConfiguration under
        /// the write lock.
        /// </summary>
        private DriverConfigurationPO _configuration;

        private Guid GetClassId()
        {
            // An explicit BP.ClassId property wins; Guid.Parse throws FormatException on a
            // malformed value, which fails construction.
            var classIdString = GetDriverPropertyOrNull("BP.ClassId");
            var classId = classIdString != null ? Guid.Parse(classIdString) : Guid.Empty;
            if (classId == Guid.Empty)
            {
                // With no class given, a driver that lists a printer for any model with a print
                // mode counts as a device monitor; everything else, including drivers with no
                // printers, is a function driver.
                return _supportedPrinters.Any(p => p.ModelId == KnownPrinterModel.Any && p.DriverCapabilities.PrintMode != DriverPrintMode.None)
                    ? KnownDriverClass.DeviceMonitor
                    : KnownDriverClass.Function;
            }
            else
            {
                return classId;
            }
        }

        private IEnumerable<Guid> GetClassInterfaceIds()
        {
            var classIdsString = GetDriverPropertyOrNull("BP.ClassInterfaceIds");
            // Accepts IDs separated by semicolons, commas or spaces in any mix; e.g. A;B, C gives
            // three Guids, with empty pieces dropped. A missing property gives an empty sequence.
            return classIdsString != null
                ? classIdsString.Split(new[] { ';', ',', ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(s => Guid.Parse(s)).ToImmutableList()
                : Enumerable.Empty<Guid>();
        }

        private int GetLoadOrderIndex()
        {
            return _loadOrderByClass.IndexOf(ClassId);
        }

        private Driver(IObjectContext ownerContext, DriverPO po)
            : base(ownerContext, po.Id)
        {
            _name = po.Name;
            _driverDll = po.DriverDll;
            _monitorDll = po.MonitorDll;
            _userDriverDll = po.UserDriverDll;

            _provider = po.Provider;
            _version = po.Version;
            _date = po.Date;

            _supportedApi = DriverWrapperContracts.Configuration.StringToDriverApiVersions(po.SupportedApi);
            _supportedPrinters = po.SupportedPrinters;

            _properties = po.Properties;

            // ClassId is computed after _supportedPrinters and _properties are assigned, since
            // GetClassId reads both.
            ClassId = GetClassId();
            ClassInterfaceIds = GetClassInterfaceIds();
        }

        public static Driver CreateFromDefinition(IObjectContext ownerContext, DriverPO po) => new Driver(ownerContext, po);
        public static Driver CreateFromStorage(IObjectContext ownerContext, DriverPO po) => new Driver(ownerContext, po);

        public Guid ClassId { get; }

        public IEnumerable<Guid> ClassInterfaceIds { get; }

        public bool IsExtension => ClassId == KnownDriverClass.Extension;
        /// <summary>
        /// Any driver that is not a function driver, extensions and device monitors included,
        /// counts as a filter.
        /// </summary>
        public bool IsFilter => !IsFunction;
        public bool IsFunction => ClassId == KnownDriverClass.Function;

        public string Name => _name;

        public string DriverDll => _driverDll;

        public string MonitorDll => _monitorDll;

        public string Version => _version;

        public static int CompareVersions(Driver a, Driver b)
        {
            // Versions compare numerically per component, so 1.10 sorts after 1.9; a version
            // string Version.Parse rejects throws.
            return System.Version.Parse(a.Version).CompareTo(System.Version.Parse(b.Version));
        }

        private PrinterPO TryGetPrinter(Device device)
        {
            // The first printer entry that matches wins, whether it targets any model or the
            // device's exact model, so entry order in the PO decides which capabilities apply.
            return _supportedPrinters.FirstOrDefault(p => p.ModelId == KnownPrinterModel.Any || p.ModelId == device.ModelId);
        }

        private PrinterPO GetPrinter(Device device)
        {
            // Throws NotSupportedException before the lookup, so the result below is never null.
            EnsureSupported(device);
            return TryGetPrinter(device);
        }

        public DriverCapabilities GetCapabilitiesFor(Device device)
        {
            return DriverCapabilitiesConverters.FromPO(GetPrinter(device).DriverCapabilities, this);
        }

        public Version GetApiVersion()
        {
            // When FindSuitableDriverApiVersion returns null, the driver is rejected with a
            // UI-formatted NotSupportedException naming it and the system title.
            var apiVersion = DriverWrapperContracts.Configuration.FindSuitableDriverApiVersion(_supportedApi);
            if (apiVersion == null)
            {
                throw new NotSupportedException(Configuration.FormatUIString(
                    Resources.Common.UnsupportedDriver, _name, _version, Configuration.GetVersionedSystemTitle()));
            }
            return apiVersion;
        }

        public void EnsureSupported()
        {
            // Only the throw matters here; the version found is discarded.
            GetApiVersion();
        }

        public void EnsureSupported(Device device)
        {
            if (TryGetPrinter(device) == null)
            {
                throw new NotSupportedException(Configuration.FormatUIString(
                    Resources.Common.UnsupportedDevice, device.Name, _name, _version));
            }
        }

        private string GetDriverPropertyOrNull(string propertyName)
        {
            return _properties?.FirstOrDefault(p => p.Name == propertyName).Value;
        }

        private string GetPrinterPropertyOrNull(Device device, string propertyName)
        {
            return GetPrinter(device).Properties?.FirstOrDefault(p => p.Name == propertyName).Value;
        }

        private string GetPrinterOrDriverPropertyOrNull(Device device, string propertyName)
        {
            // A property set on the matching printer entry overrides the same-named driver-level
            // property.
            return GetPrinterPropertyOrNull(device, propertyName) ?? GetDriverPropertyOrNull(propertyName);
        }

        /// <summary>
        /// Best effort to ensure dlls needed by the driver exist. It's up to the driver to gracefully handle cases where, say, the
        /// port or whatever the driver needs doesn't exist. Also, it's important to keep in mind that dlls referenced by DriverDll
        /// or MonitorDll can either be absolute paths, or relative paths inside the %printer%/program folder.
        /// </summary>
        public bool IsStateValid()
        {
            // An empty or whitespace driver DLL path is allowed; a non-empty one must name an
            // existing file.
            if (!string.IsNullOrWhiteSpace(_driverDll) && !File.Exists(_driverDll))
                return false;

            // The monitor DLL is required only when some printer entry has a print mode other than
            // None.
            if (_supportedPrinters.Any(p => p.DriverCapabilities.PrintMode != DriverPrintMode.None) && !File.Exists(_monitorDll))
                return false;

            if (!string.IsNullOrWhiteSpace(_userDriverDll) && !File.Exists(_userDriverDll))
                return false;

            return true;
        }

        public override string ToString() => string.Format(CultureInfo.InvariantCulture, "driver \"{0} {1}\"", Name, Version);

        protected override void NotifyObjectUpdated(object transactionContext)
        {
#pragma warning disable CS0612 // Type or member is obsolete
            // Change notification goes through the obsolete Notifier API, with the obsolete
            // warning suppressed for this call only.
            Notifier.NotifyDriverUpdated(this);
#pragma warning restore CS0612 // Type or member is obsolete
        }

        private DriverConfigurationPO LoadOrCreateConfigurationNoLock()
        {
            // Configuration is stored as metadata of this driver's storage entity; when none
            // exists yet, a default is built here but not committed.
            var config = Configuration.Storage.GetMetadata<DriverConfigurationPO>(StorageEntity);
            if (config == null)
            {
                // By default function drivers and device monitors are enabled, while extensions
                // and any other class start disabled.
                config = new DriverConfigurationPO
                {
                    Enabled = IsFunction || ClassId == KnownDriverClass.DeviceMonitor,
                };
            }

            return config;
        }

        private DriverConfigurationPO LoadConfigurationOnce()
        {
            // Caches the result in _configuration; the storage read itself runs under the
            // inherited write lock, and later calls return the cached object without locking.
            if (_configuration == null)
            {
                _thisLock.EnterWriteLock();
                try
                {
                    _configuration = LoadOrCreateConfigurationNoLock();
                }
                finally
                {
                    _thisLock.ExitWriteLock();
                }
            }

            return _configuration;
        }

        public bool Enabled => LoadConfigurationOnce().Enabled;

        public bool IsEnabledFor(Driver driver)
        {
            var configuration = LoadConfigurationOnce();
            // A null exclusion list means nothing is excluded; BinarySearch relies on the list
            // being sorted by Guid, which ModifyExclusionArray ensures.
            return configuration.ExcludedDriverIds == null || Array.BinarySearch(configuration.ExcludedDriverIds, driver.Id) < 0;
        }

        public bool IsEnabledFor(Queue queue)
        {
            var configuration = LoadConfigurationOnce();
            return configuration.ExcludedQueueIds == null || Array.BinarySearch(configuration.ExcludedQueueIds, queue.Id) < 0;
        }

        public void UpdateConfiguration(
            bool? enable,
            IEnumerable<Driver> enableForDrivers,
            IEnumerable<Driver> disableForDrivers,
            IEnumerable<Queue> enableForQueues,
            IEnumerable<Queue> disableForQueues
        )
        {
            // Only extension drivers have editable configuration, and only function drivers may
            // appear in the per-driver lists.
            if (ClassId != KnownDriverClass.Extension)
                throw new LogicErrorException($"Cannot update the {this}.");
            if (enableForDrivers.Any(d => !d.IsFunction) || disableForDrivers.Any(d => !d.IsFunction))
                throw new LogicErrorException("Unexpected non-function driver.");

            Guid[] ModifyExclusionArray(IEnumerable<Guid> currentIds, IEnumerable<Guid> addIds, IEnumerable<Guid> removeIds)
            {
                // Adds the IDs to exclude, then removes the IDs to re-enable, deduplicates and
                // sorts; e.g. current {A}, disable {B}, enable {A} gives {B}. An ID in both add
                // and remove ends up removed.
                return (currentIds ?? Enumerable.Empty<Guid>())
                    .Concat(addIds)
                    .Except(removeIds)
                    .Distinct()
                    .OrderBy(id => id)
                    .ToArray()
                    .GetNonEmptyOrNull();
            }

            _thisLock.EnterWriteLock();
            try
            {
                // Starts from the cached configuration or the stored or default one, so changes
                // build on the existing exclusions.
                var config = _configuration ?? LoadOrCreateConfigurationNoLock();
                _configuration = new DriverConfigurationPO
                {
                    Enabled = enable != null ? enable.Value : config.Enabled,
                    ExcludedDriverIds = ModifyExclusionArray(config.ExcludedDriverIds, disableForDrivers.Select(d => d.Id), enableForDrivers.Select(d => d.Id)),
                    ExcludedQueueIds = ModifyExclusionArray(config.ExcludedQueueIds, disableForQueues.Select(q => q.Id), enableForQueues.Select(q => q.Id)),
                };

                // The new object replaces the cache and is committed as the entity's metadata
                // while the write lock is still held.
                Configuration.Storage.Commit(StorageEntity, _configuration);
            }
            finally
            {
                _thisLock.ExitWriteLock();
            }
        }

        public DriverDto ToDto() => new DriverDto
        {
            Id = Id,
            Name = _name,
            Provider = _provider,
            Version = _version,
            Date = _date,
            SupportedPrinters = _supportedPrinters.Select(p => new PrinterDto
            {
                ModelId = p.ModelId,
                Name = p.Name,
                Manufacturer = p.Manufacturer,
                IconFile = p.IconFile,
                DriverCapabilities = DriverCapabilitiesConverters.ToDto(p.DriverCapabilities),
                Properties = p.Properties != null ? PropertyConverters.ToDto(p.Properties).ToArray() : null,
            }).ToArray(),
            Properties = _properties != null ? PropertyConverters.ToDto(_properties).ToArray() : null,
        };

        /// <summary>
        /// Converts the current driver into a slim little object that can expose information
        /// filters needs to use all without having to use IDs (which are a pain to get in the transform driver.)
        ///
        /// This contract is intended to live outside the DriverLoader and isn't privy to the driver unloading. This
        /// may be a problem later on, and in that case, this instance can just be controlled by the DriverLoader.
        ///  
        /// Alternatively, the DriverLoader could track and know about these instances.
        /// </summary>
        /// <param name="includeFilterDrivers">Whether the filter part of the driver information should be populated or not.</param>
        public DriverRuntimeInformationDto ToRuntimeInformation(bool includeFilterDrivers)
        {
            // When includeFilterDrivers is false, the filter fields come back null and Enabled
            // false, while ClassId and UserDriverDll are filled in either way.
            var configuration = LoadConfigurationOnce();
            return new DriverRuntimeInformationDto
            {
                ClassId = ClassId,
                ClassInterfaceIds = includeFilterDrivers ? ClassInterfaceIds.GetNonEmptyOrNull() : null,
                Enabled = includeFilterDrivers ? configuration.Enabled : false,
                ExcludedDriverIds = includeFilterDrivers ? configuration.ExcludedDriverIds : null,
                ExcludedQueueIds = includeFilterDrivers ? configuration.ExcludedQueueIds : null,
                UserDriverDll = _userDriverDll,
            };
        }

        /// <summary>
        /// Writes back the fields read in the constructor; SupportedApi is serialized from the
        /// parsed version list.
        /// </summary>
        protected override DriverPO GetPersistentState() => new DriverPO
        {
            Id = Id,
            Name = _name,
            DriverDll = _driverDll,
            MonitorDll = _monitorDll,
            UserDriverDll = _userDriverDll,
            Provider = _provider,
            Version = _version,
            Date = _date,
            SupportedApi = DriverWrapperContracts.Configuration.StringFromDriverApiVersions(_supportedApi),
            SupportedPrinters = _supportedPrinters,
            Properties = _properties,
        };
    }
}
