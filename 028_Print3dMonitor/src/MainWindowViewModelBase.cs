/*
 * Declares, as abstract read-only properties, what the main window binds to. These are the two job
 * collections, the printer's details, and the queue's paused, offline, error and unavailable
 * states, the last three each paired with a reason string. It defines no members of its own beyond
 * ViewModelBase, so derived classes decide how the values are got and when changes are raised.
 */
using System.Collections.Generic;
using GalaSoft.MvvmLight;
using Print3dViewModel;
using Zendeno;

namespace Print3dMonitor
{
    /// <summary>
    ///   What the main window shows: the print and process job lists, the printer and its queue's state.
    /// </summary>
    public abstract class MainWindowViewModelBase : ViewModelBase
    {
        /// <summary>
        /// Both job lists are JobCollectionViewModelBase, so views can follow their
        /// CollectionChanged events.
        /// </summary>
        public abstract JobCollectionViewModelBase BuildJobs { get; }
        public abstract JobCollectionViewModelBase PreprocessJobs { get; }

        public abstract string PrinterName { get; }
        public abstract string PrinterDescription { get; }
        public abstract string PrinterLocation { get; }
        public abstract string PrinterType { get; }
        public abstract string PrinterAddress { get; }
        public abstract string PrinterStatus { get; }
        public abstract DeviceStatus PrinterStatusId { get; }
        public abstract string PrinterStatusMessage { get; }
        public abstract IEnumerable<PrinterProperty> PrinterProperties { get; }

        public abstract bool IsQueuePaused { get; }
        public abstract bool IsQueueOffline { get; }
        public abstract string QueueOfflineReason { get; }
        public abstract bool IsQueueError { get; }
        public abstract string QueueErrorReason { get; }
        public abstract bool IsQueueUnavailable { get; }
        public abstract string QueueUnavailableReason { get; }
    }
}
