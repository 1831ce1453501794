/*
 * Hosts a monitor plugin loaded from an assembly path and translates wrapper contract requests
 * into the plugin's operation contexts. ExecuteOperation handles load and unload itself; for other
 * requests it builds a context, lets the monitor run against it, and returns the response the
 * context filled in. The context classes adapt contract requests to the plugin interfaces: they
 * expose request fields as properties, forward notifications to the wrapper context, record
 * cancellation flags and set the completion status. PrintContextProvider caches print contexts by
 * upload id so repeated lookups for the same upload share one instance.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Reflection;
using DriverWrapperContracts;
using Nordeno.IO;
using Nordeno.Linq;

namespace DriverClrWrapper
{
    /// <summary>
    /// Owns at most one loaded monitor at a time; _monitor is null until a LoadRequest is handled
    /// and again after an UnloadRequest.
    /// </summary>
    public sealed class MonitorWrapper : IMonitorWrapper
    {
        private readonly IMonitorWrapperContext _monitorWrapperContext;
        private Zendeno.Drivers.IMonitor _monitor;

        public MonitorWrapper(IMonitorWrapperContext monitorWrapperContext)
        {
            _monitorWrapperContext = monitorWrapperContext;
        }

        /// <summary>
        /// Load and unload are handled here and never reach the monitor. Any other request needs a
        /// prior LoadRequest, because _monitor is only set by Load. The response returned is the
        /// object held by the context, so whatever the monitor wrote through SetComplete or
        /// UploadId setters during ExecuteOperation is what the caller sees.
        /// </summary>
        OperationResponse IMonitorWrapper.ExecuteOperation(OperationRequest request)
        {
            var loadRequest = request as LoadRequest;
            if (loadRequest != null)
            {
                Load(loadRequest.MonitorPath);
                return OperationResponse.Completed;
            }

            if (request is UnloadRequest)
            {
                Unload();
                return OperationResponse.Completed;
            }

            var context = CreateOperationContext(request);

            try
            {
                _monitor.ExecuteOperation(context);
            }
            catch (Zendeno.Drivers.NotSupportedOperationException exception)
            {
                throw new NotSupportedOperationException(exception.Message, exception);
            }

            return ((IOperation)context).Response;
        }

        /// <summary>
        /// Dependency resolution is set up before Assembly.LoadFrom so that GetTypes can resolve
        /// the types the plugin references.
        /// </summary>
        private void Load(string path)
        {
            AssemblyResolver.ResolveDependenciesOf(path);

            // GetInterfaces includes inherited interfaces, so a type counts even if it implements
            // IMonitor only through a base class. Single throws if the assembly has no concrete
            // monitor type or more than one, so the assembly must contain exactly one.
            var monitorType = Assembly
                .LoadFrom(path)
                .GetTypes()
                .Where(t => !t.IsAbstract && t
                    .GetInterfaces()
                    .Contains(typeof(Zendeno.Drivers.IMonitor)))
                .Single();

            // The monitor type must have a constructor taking a MonitorContext; the wrapper
            // context is passed through it so the plugin can reach the host.
            _monitor = (Zendeno.Drivers.IMonitor) Activator.CreateInstance(monitorType, new MonitorContext(_monitorWrapperContext));
            // Device state reports from the plugin are forwarded to the host as their XML text
            // only; the sender is ignored.
            _monitor.DeviceStateChanged += (sender, e) => _monitorWrapperContext.NotifyDeviceStateChanged(e.XmlReport);
        }

        /// <summary>
        /// Calling this with nothing loaded is a no-op, so repeated unloads are harmless. Dispose
        /// runs only for monitors that implement IDisposable.
        /// </summary>
        private void Unload()
        {
            if (_monitor == null)
            {
                return;
            }

            var disposableMonitor = _monitor as IDisposable;
            if (disposableMonitor != null)
            {
                disposableMonitor.Dispose();
            }

            _monitor = null;
        }

        /// <summary>
        /// Maps each supported request type to its context by runtime type tests in a fixed order;
        /// an unmatched type raises NotSupportedException naming the request's type.
        /// </summary>
        private static Zendeno.Drivers.IOperationContext CreateOperationContext(OperationRequest request)
        {
            Zendeno.Drivers.IOperationContext result;

            var deviceAddedRequest = request as DeviceAddedRequest;
            if (deviceAddedRequest != null)
            {
                result = new DeviceAddedContext(request);
            }
            else if (request is AttachToDeviceRequest)
            {
                result = new AttachToDeviceContext(request);
            }
            else if (request is DetachFromDeviceRequest)
            {
                result = new DetachFromDeviceContext(request);
            }
            else if (request is DeviceRemovalRequest)
            {
                result = new DeviceRemovalContext(request);
            }
            else if (request is ControlResourceRequest)
            {
                result = new ControlResourceContext((ControlResourceRequest) request);
            }
            else if (request is CustomEventRequest)
            {
                result = new CustomEventContext((CustomEventRequest) request);
            }
            else
            {
                throw new NotSupportedException($"Unsupported \"{request.GetType()}\".");
            }

            return result;
        }
    }

    /// <summary>
    /// Print context created lazily by PrintContextProvider from a stored print request rather than
    /// from a running operation. Notifications are keyed by the request's UploadId and sent through
    /// the monitor wrapper context.
    /// </summary>
    internal sealed class PrintContextOnDemand :
        Zendeno.Drivers.PrintContextEvents,
        Zendeno.Drivers.IPrintContext,
        Zendeno.Drivers.IOperationContext
    {
        private readonly IMonitorWrapperContext _monitorWrapperContext;
        private readonly PrintRequest _request;

        public PrintContextOnDemand(IMonitorWrapperContext monitorWrapperContext, PrintRequest printRequest)
        {
            _monitorWrapperContext = monitorWrapperContext;
            _request = printRequest;
        }

        /// <summary>
        /// Attachments = true marks this report as the attachments part;
        /// NotifyInformationStateChanged sends the same shape with false.
        /// </summary>
        public override void NotifyAttachmentsStateChanged(Zendeno.Drivers.PrintAttachmentsState state)
        {
            _monitorWrapperContext.NotifyPrintDetailsStateChanged(_request.UploadId, new PrintDetailsState
            {
                Attachments = true,
                Complete = state.Complete,
                Log = state.Log
            });
        }

        public override void NotifyInformationStateChanged(Zendeno.Drivers.PrintInformationState state)
        {
            _monitorWrapperContext.NotifyPrintDetailsStateChanged(_request.UploadId, new PrintDetailsState
            {
                Attachments = false,
                Complete = state.Complete,
                Log = state.Log
            });
        }

        string Zendeno.Drivers.IPrintContext.UploadId => _request.UploadId;

        string Zendeno.Drivers.IPrintContext.AttachmentsOutputDirectory => _request.AttachmentsOutputDirectory;

        string Zendeno.Drivers.IPrintContext.InformationOutputDirectory => _request.InformationOutputDirectory;

        /// <summary>
        /// This context isn't tied to a running operation, so cancellation, progress, completion
        /// and the wait flag are unavailable: each of these members throws
        /// InvalidOperationException.
        /// </summary>
        bool Zendeno.Drivers.IOperationContext.IsCancellationRequested => throw new InvalidOperationException();

        void Zendeno.Drivers.IOperationContext.ThrowIfCancellationRequested()
        {
            throw new InvalidOperationException();
        }

        void Zendeno.Drivers.IOperationContext.ReportProgress(string xmlReport)
        {
            throw new InvalidOperationException();
        }

        bool Zendeno.Drivers.IOperationContext.WaitForCompletion => throw new InvalidOperationException();

        void Zendeno.Drivers.IOperationContext.SetComplete()
        {
            throw new InvalidOperationException();
        }
    }

    /// <summary>
    /// Shared base for contexts that run as a host operation: the plugin sees IOperationContext and
    /// the host controls the same object through IOperation. Cancellation is cooperative;
    /// CancelAsync only raises a flag that the plugin must poll.
    /// </summary>
    internal abstract class OperationContext :
        Zendeno.Drivers.IOperationContext,
        IOperation
    {
        private readonly OperationRequest _request;
        private readonly OperationResponse _response;
        /// <summary>
        /// Set once by CancelAsync and never cleared.
        /// </summary>
        private bool _canceling;

        public OperationContext(OperationRequest request, OperationResponse response)
        {
            _request = request;
            _response = response;
        }

        protected OperationRequest Request => _request;

        bool Zendeno.Drivers.IOperationContext.IsCancellationRequested => _canceling;

        void Zendeno.Drivers.IOperationContext.ThrowIfCancellationRequested()
        {
            if (_canceling)
            {
                throw new OperationCanceledException();
            }
        }

        /// <summary>
        /// Progress goes to the ambient DriverWrapperContracts.OperationContext.Current rather than
        /// to a field, so it depends on that ambient context being set on the calling thread.
        /// </summary>
        void Zendeno.Drivers.IOperationContext.ReportProgress(string report)
        {
            DriverWrapperContracts.OperationContext.Current.NotifyProgressChanged(report);
        }

        bool Zendeno.Drivers.IOperationContext.WaitForCompletion => Request.WaitForCompletion;

        void Zendeno.Drivers.IOperationContext.SetComplete()
        {
            SetComplete();
        }

        void IOperation.CancelAsync()
        {
            _canceling = true;
        }

        void IOperation.PauseAsync()
        {
            throw new NotSupportedException("This operation doesn't support pausing.");
        }

        void IOperation.ResumeAsync()
        {
            throw new NotSupportedException("This operation doesn't support resuming.");
        }

        public OperationResponse Response => _response;

        /// <summary>
        /// Derived contexts override this to finish their response before or after the status is
        /// marked complete.
        /// </summary>
        protected virtual void SetComplete()
        {
            _response.Status = OperationStatus.Complete;
        }
    }

    /// <summary>
    /// Print context for a running print operation; unlike PrintContextOnDemand, its notifications
    /// are keyed by the request's OperationId and go through the driver wrapper context, and
    /// progress is raised as the ProgressChanged event.
    /// </summary>
    internal sealed class PrintContext :
        Zendeno.Drivers.PrintContextEvents,
        Zendeno.Drivers.IPrintContext,
        Zendeno.Drivers.IOperationContext,
        IOperation
    {
        private readonly IDriverWrapperContext _driverWrapperContext;
        private readonly PrintRequest _request;
        private readonly OperationResponse _response = new OperationResponse();
        /// <summary>
        /// Volatile because CancelAsync may be called from a thread other than the one the plugin
        /// polls on.
        /// </summary>
        private volatile bool _canceling;

        public PrintContext(IDriverWrapperContext driverWrapperContext, PrintRequest request)
        {
            _driverWrapperContext = driverWrapperContext;
            _request = request;
        }

        public override void NotifyAttachmentsStateChanged(Zendeno.Drivers.PrintAttachmentsState state)
        {
            _driverWrapperContext.NotifyPrintDetailsStateChanged(_request.OperationId, new PrintDetailsState
            {
                Attachments = true,
                Complete = state.Complete,
                Log = state.Log
            });
        }

        public override void NotifyInformationStateChanged(Zendeno.Drivers.PrintInformationState state)
        {
            _driverWrapperContext.NotifyPrintDetailsStateChanged(_request.OperationId, new PrintDetailsState
            {
                Attachments = false,
                Complete = state.Complete,
                Log = state.Log
            });
        }

        string Zendeno.Drivers.IPrintContext.UploadId => _request.UploadId;

        string Zendeno.Drivers.IPrintContext.AttachmentsOutputDirectory => _request.AttachmentsOutputDirectory;

        string Zendeno.Drivers.IPrintContext.InformationOutputDirectory => _request.InformationOutputDirectory;

        bool Zendeno.Drivers.IOperationContext.IsCancellationRequested => _canceling;

        void Zendeno.Drivers.IOperationContext.ThrowIfCancellationRequested()
        {
            if (_canceling)
            {
                throw new OperationCanceledException();
            }
        }

        void Zendeno.Drivers.IOperationContext.ReportProgress(string xmlReport)
        {
            // Copying the delegate to a local means a subscriber removed between the null check
            // and the call can't cause a null dereference.
            var handler = ProgressChanged;
            handler?.Invoke(this, new OperationProgressEventArgs { XmlReport = xmlReport });
        }

        bool Zendeno.Drivers.IOperationContext.WaitForCompletion => _request.WaitForCompletion;

        void Zendeno.Drivers.IOperationContext.SetComplete()
        {
            _response.Status = OperationStatus.Complete;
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

        public event EventHandler<OperationProgressEventArgs> ProgressChanged;

        OperationResponse IOperation.Response => _response;
    }

    /// <summary>
    /// One context that serves both the process and upload interfaces for a single ProcessRequest;
    /// the upload id the plugin assigns is stored on the ProcessResponse passed to the base.
    /// </summary>
    internal sealed class ProcessUploadContext : OperationContext, Zendeno.Drivers.IProcessContext, Zendeno.Drivers.IUploadContext
    {
        private readonly IDriverWrapperContext _driverWrapperContext;

        public ProcessUploadContext(IDriverWrapperContext driverWrapperContext, ProcessRequest request)
            : base(request, new ProcessResponse())
        {
            _driverWrapperContext = driverWrapperContext;
        }

        string Zendeno.Drivers.IProcessContext.InputDirectory => ((ProcessRequest)Request).InputDirectory;

        string Zendeno.Drivers.IProcessContext.OutputDirectory => ((ProcessRequest)Request).OutputDirectory;

        System.Collections.Generic.IEnumerable<Guid> Zendeno.Drivers.IProcessContext.ProcessorIds => ((ProcessRequest)Request).ProcessorIds;

        /// <summary>
        /// A null list throws, an empty list returns without notifying, and otherwise the ids are
        /// copied to an array once before being sent with this operation's id.
        /// </summary>
        void Zendeno.Drivers.IProcessContext.ReleaseProcessors(System.Collections.Generic.IEnumerable<Guid> processorIds)
        {
            if (processorIds == null)
            {
                throw new ArgumentNullException(nameof(processorIds));
            }

            if (!processorIds.Any())
            {
                return;
            }

            _driverWrapperContext.NotifyProcessorsReleased(Request.OperationId, processorIds.ToArray());
        }

        string Zendeno.Drivers.IUploadContext.InputDirectory => ((ProcessRequest)Request).InputDirectory;

        string Zendeno.Drivers.IUploadContext.UploadId
        {
            get => ((ProcessResponse)Response).UploadId;
            set => ((ProcessResponse)Response).UploadId = value;
        }
    }

    /// <summary>
    /// Bridges a string-based contract request and response to the stream-based interfaces the
    /// plugin expects.
    /// </summary>
    internal sealed class ProcessRequestContext :
        OperationContext,
        Zendeno.Drivers.IProcessRequestContext
    {
        private readonly ProcessRequestRequest _wrappedRequest;
        private readonly ProcessRequestResponse _wrappedResponse;

        public ProcessRequestContext(DriverWrapperContracts.ProcessRequestRequest request)
            : base(request, new DriverWrapperContracts.ProcessRequestResponse())
        {
            _wrappedRequest = new ProcessRequestRequest(request.Data);
            _wrappedResponse = new ProcessRequestResponse();
        }

        Zendeno.Drivers.IProcessRequestRequest Zendeno.Drivers.IProcessRequestContext.Request => _wrappedRequest;

        Zendeno.Drivers.IProcessRequestResponse Zendeno.Drivers.IProcessRequestContext.Response => _wrappedResponse;

        /// <summary>
        /// The plugin must set ContentEncoding before completing; otherwise this throws before the
        /// status changes. After the status is set, the output stream is rewound to the start
        /// because the plugin's writes leave the position at the end, and the whole stream is
        /// decoded into the response Data.
        /// </summary>
        protected override void SetComplete()
        {
            if (_wrappedResponse.ContentEncoding == null)
            {
                throw new NotSupportedException("Unsupported response data encoding.");
            }

            base.SetComplete();

            _wrappedResponse.OutputStream.Seek(0, SeekOrigin.Begin);
            ((DriverWrapperContracts.ProcessRequestResponse)Response).Data = StreamHelper.ReadAllText(_wrappedResponse.OutputStream, _wrappedResponse.ContentEncoding);
        }

        private sealed class ProcessRequestRequest : Zendeno.Drivers.IProcessRequestRequest
        {
            public ProcessRequestRequest(string data)
            {
                // Input is fixed to UTF-16 little-endian: for example data "ab" becomes 4 bytes in
                // the stream. A null data string makes GetBytes throw.
                ContentEncoding = System.Text.Encoding.Unicode;
                // The stream is not writable, so the plugin can only read the request body.
                InputStream = new MemoryStream(ContentEncoding.GetBytes(data), false);
            }

            public System.Text.Encoding ContentEncoding { get; private set; }

            public Stream InputStream { get; private set; }
        }

        /// <summary>
        /// ContentEncoding starts null and the stream empty; the plugin fills both before calling
        /// SetComplete.
        /// </summary>
        private sealed class ProcessRequestResponse : Zendeno.Drivers.IProcessRequestResponse
        {
            public ProcessRequestResponse()
            {
                OutputStream = new MemoryStream();
            }

            public System.Text.Encoding ContentEncoding { get; set; }

            public Stream OutputStream { get; private set; }
        }
    }

    /// <summary>
    /// Caches one print context per upload id so all lookups for the same upload share its
    /// instance.
    /// </summary>
    internal sealed class PrintContextProvider
    {
        private readonly ConcurrentDictionary<string, Zendeno.Drivers.IPrintContext> _printContexts =
            EnumerableEx.CreateConcurrentDictionary<string, Zendeno.Drivers.IPrintContext>();

        private readonly IMonitorWrapperContext _monitorWrapperContext;

        public PrintContextProvider(IMonitorWrapperContext monitorWrapperContext)
        {
            _monitorWrapperContext = monitorWrapperContext;
        }

        /// <summary>
        /// Returns null when the host has no print request for the id; nothing is cached in that
        /// case, so a later call for the same id asks the host again.
        /// </summary>
        public Zendeno.Drivers.IPrintContext TryGetPrintContext(string uploadId)
        {
            if (string.IsNullOrEmpty(uploadId))
            {
                throw new ArgumentException("Upload identifier cannot be empty.");
            }

            if (_printContexts.TryGetValue(uploadId, out var existingContext))
            {
                return existingContext;
            }

            var printRequest = _monitorWrapperContext.TryGetPrintRequest(uploadId);
            if (printRequest == null)
            {
                return null;
            }

            // GetOrAdd keeps whichever instance was stored first if two callers race past the
            // TryGetValue check, so both receive the same context.
            return _printContexts.GetOrAdd(uploadId, new PrintContextOnDemand(_monitorWrapperContext, printRequest));
        }
    }

    /// <summary>
    /// Upload-only context; the UploadId the plugin sets is written to the UploadResponse and so
    /// reaches the caller in the returned response.
    /// </summary>
    internal sealed class UploadContext : OperationContext,
        Zendeno.Drivers.IUploadContext
    {
        public UploadContext(UploadRequest request)
            : base(request, new UploadResponse())
        {
        }

        string Zendeno.Drivers.IUploadContext.UploadId
        {
            get => ((UploadResponse)Response).UploadId;
            set => ((UploadResponse)Response).UploadId = value;
        }

        string Zendeno.Drivers.IUploadContext.InputDirectory => ((UploadRequest)Request).InputDirectory;
    }

    /// <summary>
    /// Host-side control of a running operation plus access to its response; in the shown
    /// implementations pause and resume throw NotSupportedException and only cancellation is
    /// honoured.
    /// </summary>
    internal interface IOperation
    {
        void CancelAsync();

        void PauseAsync();

        void ResumeAsync();

        OperationResponse Response { get; }
    }
}
