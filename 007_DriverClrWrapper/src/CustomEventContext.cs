/*
 * Hands a received custom event to the driver as an operation. The driver reads EventId and the
 * input bytes from the CustomEventRequest, may set output bytes, and calls SetComplete; the host
 * then reads the CustomEventResponse unchanged. Cancellation reaches the driver only through the
 * token that IOperation.CancelAsync cancels, and pausing and resuming throw NotSupportedException.
 */
using System;
using System.IO;
using System.Threading;
using DriverWrapperContracts;
using Nordeno;
using Nordeno.IO;
using Zendeno.Drivers;
using CustomEventContextBase = Zendeno.Drivers.CustomEventContext;
using DriverCustomEventContext = Zendeno.Drivers.CustomEventContext;
using OperationRequest = DriverWrapperContracts.OperationRequest;
using OperationResponse = DriverWrapperContracts.OperationResponse;

namespace DriverClrWrapper
{
    internal sealed class CustomEventContext : CustomEventContextBase, IOperation
    {
        private readonly CustomEventRequest _request;
        private readonly CustomEventResponse _response = new CustomEventResponse();
        private readonly CancellationTokenSource _cts = new CancellationTokenSource();

        public CustomEventContext(CustomEventRequest request)
        {
            _request = request;
        }

        public override CancellationToken CancellationToken => _cts.Token;

        public override bool WaitForCompletion => _request.WaitForCompletion;

        public override void ReportProgress(string xmlReport)
        {
            // Uses the ambient contract OperationContext.Current, which must be set on the calling
            // thread.
            DriverWrapperContracts.OperationContext.Current.NotifyProgressChanged(xmlReport);
        }

        public override void SetComplete()
        {
            _response.Status = OperationStatus.Completed;
        }

        OperationResponse IOperation.Response => _response;

        void IOperation.CancelAsync()
        {
            _cts.Cancel();
        }

        void IOperation.PauseAsync()
        {
            throw new NotSupportedException("This operation doesn't support pausing.");
        }

        void IOperation.ResumeAsync()
        {
            throw new NotSupportedException("This operation doesn't support resuming.");
        }

        public override string EventId => _request.EventId;

        public override Stream GetInputData()
        {
            // Each call wraps the same request bytes in a new non-writable stream, so the driver
            // may read them more than once.
            return _request.InputData == null ? null : new MemoryStream(_request.InputData, false);
        }

        public override void SetOutputData(Stream stream)
        {
            // A null stream clears any output set earlier; otherwise the whole stream replaces it.
            _response.OutputData = stream != null ? stream.ReadAllBytes() : null;
        }
    }
}
