/*
 * Wraps a print queue for display, exposing its name and network location and comparing entries by
 * queue Id.
 */
using GalaSoft.MvvmLight;
using Zendeno;
using System;
using Print3dViewModel;
using Utilities = Print3dViewModel.Utilities;

namespace SubmitJob
{
    public sealed class PrinterViewModel : ViewModelBase, IEquatable<PrinterViewModel>
    {
        internal PrinterViewModel(Queue queue)
        {
            SystemQueue = queue;
        }

        public string Name => SystemQueue.Name;

        public string NetworkLocation => Utilities.GetNetworkLocation(SystemQueue, false);

        internal Queue SystemQueue { get; private set; }

        /// <summary>
        /// Explicit implementation, so only callers going through
        /// IEquatable&lt;PrinterViewModel&gt; get this Id comparison.
        /// </summary>
        bool IEquatable<PrinterViewModel>.Equals(PrinterViewModel other)
        {
            return SystemQueue.Id == other.SystemQueue.Id;
        }
    }
}
