using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Print3dService
{
    /// <summary>
    /// Holds the contexts associated to a <see cref="Driver"/>.
    /// </summary>
    struct DriverOperationContext
    {
        /// <summary>
        /// A <see cref="CancellationToken"/> that gets cancelled to break off operations.
        /// </summary>
        public CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// A wrapper variant that can perform driver operations, or <c>null</c> if no such object is available.
        /// </summary>
        public DriverContext DriverContext { get; set; }

        /// <summary>
        /// A wrapper variant that can watch the physical device's status, mostly concerned with job progress, or <c>null</c> if no such object is available.
        /// </summary>
        public MonitorContext MonitorContext { get; set; }

        /// <summary>
        /// A wrapper variant that can watch the physical device's status in the background, or <c>null</c> if no such object is available.
        /// </summary>
        public DeviceMonitor DeviceMonitor { get; set; }

        /// <summary>
        /// Whether the <see cref="DriverContext"/> is present to provide the functionality.
        /// </summary>
        public bool CanDrive => DriverContext != null;

        /// <summary>
        /// Whether the <see cref="DriverContext"/> is present to provide the functionality.
        /// </summary>
        public bool CanGetPrintDetails => CanDrive && DriverContext.DriverCapabilities.CanGetPrintDetails;

        /// <summary>
        /// Whether the <see cref="MonitorContext"/> is present to provide the functionality.
        /// </summary>
        public bool CanMonitor => MonitorContext != null;

        /// <summary>
        /// Whether the driver can process the given processors internally.
        /// </summary>
        public bool CanProcess(IEnumerable<Guid> processorIds)
        {
            // Without a DriverContext no processor can run inside the driver.
            if (!CanDrive)
                return false;

            var processors = DriverContext.GetProcessorsAsync();

            // Returns false when none of the requested IDs belong to this driver, and also when
            // processorIds is empty.
            if (!processors.Any(p => processorIds.Contains(p.Id)))
                return false;

            // A partial overlap is an error, not a false result. With a driver offering {A, B}:
            // {A} gives true, {C} gives false, {A, C} throws.
            if (!processorIds.All(id => processors.Any(p => p.Id == id)))
            {
                throw new NotSupportedException("The processors from different drivers are not supported.");
            }

            return true;
        }

        /// <summary>
        /// Whether the <see cref="DriverContext"/> is present to provide the functionality.
        /// </summary>
        public bool CanPrint => CanDrive && DriverContext.DriverCapabilities.CanPrint;

        /// <summary>
        /// Whether the <see cref="DriverContext"/> is present to provide the functionality.
        /// </summary>
        public bool CanUpload => CanDrive && DriverContext.DriverCapabilities.CanUpload;
    }
}
