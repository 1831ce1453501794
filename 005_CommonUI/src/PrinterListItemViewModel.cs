/*
 * Holds one row of a printer list: queue, printer, status and driver details as plain properties,
 * plus a selection flag.
 */
using System;
using GalaSoft.MvvmLight;
using Zendeno;

namespace CommonUI
{
    public class PrinterListItemViewModel : ObservableObject
    {
        private bool _selected;

        public Guid QueueId { get; set; }
        public string QueueName { get; set; }
        public string QueueStatus { get; set; }
        public string QueueStatusMessage { get; set; }
        public string QueueDescription { get; set; }
        public string QueueLocation { get; set; }
        public string PrinterLocation { get; set; }
        public string PrinterManufacturer { get; set; }
        public string PrinterModel { get; set; }

        public string PrinterStatus { get; set; }
        /// <summary>
        /// Raw device status, kept beside the display string PrinterStatus.
        /// </summary>
        public DeviceStatus PrinterStatusId { get; set; }
        public string PrinterStatusMessage { get; set; }
        public string DriverName { get; set; }
        public string DriverProvider { get; set; }
        public string DriverVersion { get; set; }

        /// <summary>
        /// The only property here that raises PropertyChanged. PrinterListViewModel watches it on
        /// every added item so it can re-check whether Accept can run.
        /// </summary>
        public bool IsSelected
        {
            get { return _selected; }
            set
            {
                _selected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }
    }
}
