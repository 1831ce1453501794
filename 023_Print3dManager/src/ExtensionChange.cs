/*
 * Applies a batch of extension changes to the print service through one DriverSetupUpdater. The
 * global extension switch is queued first, then for each extension its own enabled state, its
 * per-driver assignments and its per-queue assignments. A null flag or a null collection means no
 * change and is skipped. All operations are queued on the updater and committed together at the
 * end.
 */
using System;
using System.Threading;

namespace Print3dManager
{
    public sealed class ExtensionChange
    {
        /// <summary>
        /// A null flag means the global switch was not changed, so nothing is queued; true and
        /// false enable or disable the filter driver as a whole.
        /// </summary>
        private static void EnableExtensions(bool? areExtensionUsed, Print3dService.DriverSetupUpdater driverSetupUpdater)
        {
            if (!areExtensionUsed.HasValue)
                return;

            if (areExtensionUsed.Value)
                driverSetupUpdater.EnableFilterDriver();
            else
                driverSetupUpdater.DisableFilterDriver();
        }

        /// <summary>
        /// Same three-way rule for one extension, passing its id.
        /// </summary>
        private static void EnableExtension(ExtensionApplyData extension, Print3dService.DriverSetupUpdater driverSetupUpdater)
        {
            if (!extension.IsEnabled.HasValue)
                return;

            if (extension.IsEnabled.Value)
                driverSetupUpdater.EnableFilterDriver(extension.Id);
            else
                driverSetupUpdater.DisableFilterDriver(extension.Id);
        }

        /// <summary>
        /// Assignment entries carry a plain bool, so each one always queues either an enable or a
        /// disable of the extension for that driver.
        /// </summary>
        private static void EnableExtensionForDriver(Guid extensionId, ExtensionAssignmentData driverAssignment, Print3dService.DriverSetupUpdater driverSetupUpdater)
        {
            if (driverAssignment.IsEnabled)
                driverSetupUpdater.EnableFilterDriverForDriver(extensionId, driverAssignment.Id);
            else
                driverSetupUpdater.DisableFilterDriverForDriver(extensionId, driverAssignment.Id);
        }

        /// <summary>
        /// Queue counterpart of EnableExtensionForDriver; the entry's Id is a queue id here.
        /// </summary>
        private static void EnableExtensionForQueue(Guid extensionId, ExtensionAssignmentData queueAssignment, Print3dService.DriverSetupUpdater driverSetupUpdater)
        {
            if (queueAssignment.IsEnabled)
                driverSetupUpdater.EnableFilterDriverForQueue(extensionId, queueAssignment.Id);
            else
                driverSetupUpdater.DisableFilterDriverForQueue(extensionId, queueAssignment.Id);
        }

        /// <summary>
        /// The parameters argument must be an ExtensionManagerElevatedParameters, or the cast below
        /// throws InvalidCastException.
        /// </summary>
        public static object Apply(object parameters, IProgress<object> progressHandler)
        {
            var elevatedParams = (ExtensionManagerElevatedParameters)parameters;

            // This command is running with local service account privelages.
            var config = new Print3dService.Configurator(elevatedParams.ServerHost, elevatedParams.ServerPort);

            var applyData = elevatedParams.ApplyData;

            // Calling ::Commit() is very SLOW, so we accumulate as many operations as we can and only call commit in the end.
            var updater = config.UpdateDriverSetup();

            // The global switch is queued before any per-extension change.
            EnableExtensions(applyData.AreExtensionUsed, updater);
            // With no extension list, only the global switch and the commit run.
            if (applyData.Extensions != null)
            {
                foreach (var e in applyData.Extensions)
                {
                    // Notify the filter driver of global changes.
                    EnableExtension(e, updater);

                    // Notify the filter driver of per-driver assignment changes.
                    if (e.ChangedDriverAssignments != null)
                    {
                        // Each entry's Id is a driver id; e.Id supplies the extension.
                        foreach (var a in e.ChangedDriverAssignments)
                        {
                            EnableExtensionForDriver(e.Id, a, updater);
                        }
                    }

                    // Notify the filter driver of per-queue assignment changes.
                    if (e.ChangedQueueAssignments != null)
                    {
                        foreach (var a in e.ChangedQueueAssignments)
                        {
                            EnableExtensionForQueue(e.Id, a, updater);
                        }
                    }
                }
            }

            // The driver setup changes are committed at once.
            updater.Commit(true, default(CancellationToken), TimeSpan.MaxValue);

            // Returns null; the caller receives no result data.
            return null;
        }
    }
}
