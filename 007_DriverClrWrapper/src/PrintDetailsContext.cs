/*
 * Serves one driver request for the details of an earlier upload. The constructor picks which
 * output directory the driver sees and which response type it fills; the other directory stays
 * null. The driver reads the upload id and directory through IPrintContext, raises state
 * notifications that set the response status, polls the cancel flag that CancelAsync raises, and
 * calls SetComplete; the caller reads the result through IOperation.Response.
 */
using System;
using DriverWrapperContracts;

namespace DriverClrWrapper
{
    /// <summary>
    /// The print context of a request for the print information or the print attachments of an upload printed before:
    /// only the output directory of the requested details is set, and the driver's state notifications make the response.
    /// </summary>
    internal sealed class PrintDetailsContext :
        Zendeno.Drivers.PrintContextEvents,
        Zendeno.Drivers.IPrintContext,
        Zendeno.Drivers.IOperationContext,
        IOperation
    {
        private readonly OperationRequest _request;
        private readonly string _uploadId;
        private readonly string _informationOutputDirectory;
        private readonly string _attachmentsOutputDirectory;
        private readonly OperationResponse _response;
        /// <summary>
        /// Volatile so that a write from CancelAsync is seen by a driver polling from another
        /// thread; once set, it is never cleared.
        /// </summary>
        private volatile bool _canceling;

        public PrintDetailsContext(GetPrintInformationRequest request)
        {
            _request = request;
            _uploadId = request.UploadId;
            _informationOutputDirectory = request.OutputDirectory;
            _response = new GetPrintInformationResponse();
        }

        public PrintDetailsContext(GetPrintAttachmentsRequest request)
        {
            _request = request;
            _uploadId = request.UploadId;
            _attachmentsOutputDirectory = request.OutputDirectory;
            _response = new GetPrintAttachmentsResponse();
        }

        public override void NotifyAttachmentsStateChanged(Zendeno.Drivers.PrintAttachmentsState state)
        {
            // The response's type records which constructor ran, so a notification of the other
            // kind throws instead of filling a response the caller does not expect.
            var response = _response as GetPrintAttachmentsResponse;
            if (response == null)
                throw new InvalidOperationException("The print information was requested.");

            response.Log = state.Log;
            // An incomplete state leaves PartiallyCompleted, which SetComplete keeps because it
            // only replaces None.
            response.Status = state.Complete ? OperationStatus.Completed : OperationStatus.PartiallyCompleted;
        }

        public override void NotifyInformationStateChanged(Zendeno.Drivers.PrintInformationState state)
        {
            if (!(_response is GetPrintInformationResponse))
                throw new InvalidOperationException("The print attachments were requested.");

            _response.Status = state.Complete ? OperationStatus.Completed : OperationStatus.PartiallyCompleted;
        }

        string Zendeno.Drivers.IPrintContext.UploadId => _uploadId;

        string Zendeno.Drivers.IPrintContext.InformationOutputDirectory => _informationOutputDirectory;

        string Zendeno.Drivers.IPrintContext.AttachmentsOutputDirectory => _attachmentsOutputDirectory;

        bool Zendeno.Drivers.IOperationContext.IsCancellationRequested => _canceling;

        void Zendeno.Drivers.IOperationContext.ThrowIfCancellationRequested()
        {
            if (_canceling)
                throw new OperationCanceledException();
        }

        void Zendeno.Drivers.IOperationContext.ReportProgress(string xmlReport)
        {
            DriverWrapperContracts.OperationContext.Current.NotifyProgressChanged(xmlReport);
        }

        /// <summary>
        /// Read from the stored request itself, so both request kinds share this flag.
        /// </summary>
        bool Zendeno.Drivers.IOperationContext.WaitForCompletion => _request.WaitForCompletion;

        void Zendeno.Drivers.IOperationContext.SetComplete()
        {
            // Example: with no notification, Status is None and becomes Completed; after an
            // incomplete notification it stays PartiallyCompleted.
            if (_response.Status == OperationStatus.None)
                _response.Status = OperationStatus.Completed;
        }

        void IOperation.CancelAsync()
        {
            _canceling = true;
        }

        void IOperation.PauseAsync()
        {
            throw new NotSupportedException();
        }

        void IOperation.ResumeAsync()
        {
            throw new NotSupportedException();
        }

        OperationResponse IOperation.Response => _response;
    }
}
