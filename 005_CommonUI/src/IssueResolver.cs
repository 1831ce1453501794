/*
 * Inspects a queue, its device and driver, and the server's health, and turns any problems into
 * QueueIssueType flags. It also holds the actions that clear each kind of issue. Detect and the
 * public DetectServerIssues only read state, while AssignDriver, ResumeQueue, StartMonitor and
 * ResolveServerIssues change it. IssueResolverViewModel detects first and then calls the action
 * that matches each flag.
 */
using System;
using System.Linq;
using Zendeno;
using Print3dService;
using Print3dViewModel;

namespace CommonUI
{
    public static class IssueResolver
    {
        public static bool HasIssues(Queue queue, Device device, Driver driver)
        {
            return Detect(queue, device, driver) != QueueIssueType.None;
        }

        public static QueueIssueType Detect(Queue queue, Device device, Driver driver)
        {
            // The printer entry is the driver's supported printer whose ModelId matches the
            // device. With no driver it stays null, which also rules out MonitorDown below.
            Printer printer = driver == null
                ? null
                : driver.GetSupportedPrinters().FirstOrDefault(p => p.ModelId == device.ModelId);

            QueueIssueType issueFlags = QueueIssueType.None;

            if (queue.IsPaused)
            {
                issueFlags |= QueueIssueType.Paused;
            }
            if (driver == null)
            {
                issueFlags |= QueueIssueType.NoDriver;
            }
            // Flags accumulate, so a paused queue without a driver returns Paused | NoDriver.
            // MonitorDown needs a queue in error that is not remote, a printing-capable printer
            // for the model and an unknown device status.
            if (queue.IsInError && !queue.IsRemoteQueue() && printer != null && printer.DriverCapabilities.CanPrint && queue.DeviceStatus == DeviceStatus.Unknown)
            {
                issueFlags |= QueueIssueType.MonitorDown;
            }

            return issueFlags;
        }

        private static QueueIssueType DetectServerIssues(Configurator configurator, bool acknowledge)
        {
            ServerHealth health = configurator.QueryServerHealth(acknowledge);
            QueueIssueType issueFlags = QueueIssueType.None;

            if (health.StorageCorrupted)
            {
                issueFlags |= QueueIssueType.StorageCorruption;
            }
            if (health.UnexpectedShutdown)
            {
                issueFlags |= QueueIssueType.UnexpectedShutdown;
            }

            return issueFlags;
        }

        public static QueueIssueType DetectServerIssues(Configurator configurator) => DetectServerIssues(configurator, false);
        /// <summary>
        /// Runs the same health query with acknowledge set and discards the returned flags.
        /// </summary>
        public static void ResolveServerIssues(Configurator configurator) => DetectServerIssues(configurator, true);

        public static void AssignDriver(IView view, Configurator configurator, Guid queueId, Guid newDriverId)
        {
            // A false result from the switch helper ends the call with OperationCanceledException
            // before the queue's driver setup is changed.
            if (!DriverSwitchHelper.Switch(queueId, newDriverId, new DriverSwitchOptions { View = view }))
            {
                throw new OperationCanceledException();
            }
            configurator.UpdateDriverSetup()
                .AssignDriverToQueue(queueId, newDriverId)
                .Commit();
        }

        public static void ResumeQueue(IView view, Guid queueId)
        {
            Manager manager = new Manager(view.ServerHost, view.ServerPort);
            try
            {
                // First throws when no queue has this id, and the finally still disconnects.
                manager.GetQueues().First(q => q.Id == queueId).Resume();
            }
            finally
            {
                manager.Disconnect();
            }
        }

        public static void StartMonitor(Configurator configurator, Guid queueId)
        {
            configurator.StartDriver(queueId, Guid.Empty);
        }
    }
}
