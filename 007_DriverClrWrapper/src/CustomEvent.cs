/*
 * Lets a driver raise a custom event: it configures the event and its input bytes, calls
 * NotifyAsync once, then reads any output bytes. The inner Event enforces the order. EventId,
 * input data and WaitForCompletion can only be set before notification, and output can only be
 * read after it.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using DriverWrapperContracts;
using Nordeno;
using Nordeno.IO;
using Zendeno.Drivers;
using CustomEventBase = Zendeno.Drivers.CustomEvent;

namespace DriverClrWrapper
{
    internal sealed class CustomEvent : CustomEventBase
    {
        private readonly Event _event;
        private string _eventId;
        private byte[] _inputData;
        private byte[] _outputData;

        public CustomEvent(INotifyEvent notifier)
        {
            _event = new Event(notifier);
        }

        public override bool WaitForCompletion
        {
            get { return _event.WaitForCompletion; }
            set { _event.WaitForCompletion = value; }
        }

        public override bool NotifyAll { get; set; }

        public override bool NotifySelf { get; set; }

        public override Zendeno.Drivers.EventErrorPolicy ErrorPolicy { get; set; }

        public override string EventId
        {
            get { return _eventId; }
            set
            {
                _event.EnsureNotNotified();
                _eventId = value;
            }
        }

        public override Stream GetOutputData()
        {
            _event.EnsureNotified();
            // Returns a non-writable stream over the stored bytes, or null when the notify
            // response carried no output.
            return _outputData == null ? null : new MemoryStream(_outputData, false);
        }

        public override async Task<bool> NotifyAsync(CancellationToken cancellationToken)
        {
            var request = new NotifyCustomEventRequest
            {
                NotifyAll = NotifyAll,
                NotifySelf = NotifySelf,
                ErrorPolicy = (NotifyEventErrorPolicy)ErrorPolicy,
                EventId = _eventId,
                InputData = _inputData
            };

            var response = await _event.NotifyAsync<DriverWrapperContracts.NotifyCustomEventResponse>(cancellationToken, request);
            // A null response means the notifier reported the event as unsupported. The event
            // still counts as notified, but no output is recorded.
            if (response == null)
                return false;

            _outputData = response.OutputData;

            return true;
        }

        public override void SetInputData(Stream stream)
        {
            _event.EnsureNotNotified();
            _inputData = stream.ReadAllBytes();
        }
    }
}
