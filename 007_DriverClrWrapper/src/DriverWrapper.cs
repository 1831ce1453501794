/*
 * Hosts one driver and routes contract requests to it. Load and Unload requests are handled here
 * directly. Every other request becomes an operation context, registered in _operations under its
 * OperationId for the length of the driver call, so that AbortOperationAsync, PauseOperationAsync
 * and ResumeOperationAsync arriving from other calls can find it. Two kinds of driver API
 * exception are rethrown as their contract counterparts, and the operation's response is returned
 * once the driver returns.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Reflection;
using DriverWrapperContracts;
using Nordeno.Linq;
using Zendeno.Drivers;
using AlreadyProcessedException = Zendeno.Drivers.AlreadyProcessedException;
using NotSupportedOperationException = Zendeno.Drivers.NotSupportedOperationException;
using OperationRequest = DriverWrapperContracts.OperationRequest;
using OperationResponse = DriverWrapperContracts.OperationResponse;
using ProcessorInformation = Zendeno.ProcessorInformation;

namespace DriverClrWrapper
{
    public  sealed class DriverWrapper : IDriverWrapper
    {
        private readonly IDriverWrapperContext _driverWrapperContext;
        private IDriver _driver;
        /// <summary>
        /// Holds only operations whose driver call is in progress. Entries are added just before
        /// the driver call and removed right after it.
        /// </summary>
        private readonly ConcurrentDictionary<int, IOperation> _operations = EnumerableEx.CreateConcurrentDictionary<int, IOperation>();

        public DriverWrapper(IDriverWrapperContext driverWrapperContext)
        {
            _driverWrapperContext = driverWrapperContext;
        }

        OperationResponse IDriverWrapper.ExecuteOperation(OperationRequest request)
        {
            if (request is LoadRequest)
            {
                Load(((LoadRequest) request).DriverPath);
                return OperationResponse.Completed;
            }
            if (request is UnloadRequest)
            {
                Unload();
                return OperationResponse.Completed;
            }

            // The context is built before the duplicate check, so an unsupported request type
            // fails here without touching _operations.
            var operation = CreateOperation(request);

            // If two concurrent requests share an OperationId, the second fails here while the
            // first keeps running.
            if (!_operations.TryAdd(request.OperationId, operation))
                throw new InvalidOperationException("Operation with the same identifier is already executing.");

            try
            {
                try
                {
                    _driver.ExecuteOperation((IOperationContext) operation);
                }
                catch (AlreadyProcessedException ex)
                {
                    // Translates to the contract exception with the same message and the driver's
                    // exception as inner exception; other exceptions pass through unchanged.
                    throw new DriverWrapperContracts.AlreadyProcessedException(ex.Message, ex);
                }
                catch (NotSupportedOperationException ex)
                {
                    throw new DriverWrapperContracts.NotSupportedOperationException(ex.Message, ex);
                }

                return operation.Response;
            }
            finally
            {
                // Runs on success and failure alike, so a finished or failed operation can no
                // longer be aborted, paused or resumed.
                _operations.TryRemove(request.OperationId, out operation);
            }
        }

        void IDriverWrapper.AbortOperationAsync(int operationId)
        {
            IOperation operation;
            // An unknown or already finished id is ignored rather than reported.
            if (_operations.TryGetValue(operationId, out operation))
                operation.CancelAsync();
        }

        void IDriverWrapper.PauseOperationAsync(int operationId)
        {
            IOperation operation;
            if (_operations.TryGetValue(operationId, out operation))
                operation.PauseAsync();
        }

        void IDriverWrapper.ResumeOperationAsync(int operationId)
        {
            IOperation operation;
            if (_operations.TryGetValue(operationId, out operation))
                operation.ResumeAsync();
        }

        /// <summary>
        /// Copies the driver's processors into a new array on each read.
        /// </summary>
        ProcessorInformation[] IDriverWrapper.Processors => _driver.Processors.ToArray();

        private IOperation CreateOperation(OperationRequest request)
        {
            IOperation operation = null;
            // A ProcessRequest with UploadScheduled set gets a ProcessUploadContext, and otherwise
            // a plain ProcessContext. Known contract requests with no driver API counterpart throw
            // the contract NotSupportedOperationException, while unrecognized types throw
            // NotSupportedException.
            if (request is ProcessRequest)
                operation = ((ProcessRequest) request).UploadScheduled
                    ? (IOperation) new ProcessUploadContext(_driverWrapperContext, (ProcessRequest) request)
                    : new ProcessContext(_driverWrapperContext, (ProcessRequest) request);
            else if (request is UploadRequest)
                operation = new UploadContext((UploadRequest) request);
            else if (request is PrintRequest)
                operation = new PrintContext(_driverWrapperContext, (PrintRequest) request);
            else if (request is DeviceAddedRequest)
                operation = new DeviceAddedContext(request);
            else if (request is AttachToDeviceRequest)
                operation = new AttachToDeviceContext(request);
            else if (request is DetachFromDeviceRequest)
                operation = new DetachFromDeviceContext(request);
            else if (request is DeviceRemovalRequest)
                operation = new DeviceRemovalContext(request);
            else if (request is ProcessRequestRequest)
                operation = new ProcessRequestContext((ProcessRequestRequest) request);
            else if (request is ControlResourceRequest)
                operation = new ControlResourceContext((ControlResourceRequest) request);
            else if (request is CustomEventRequest)
                operation = new CustomEventContext((CustomEventRequest) request);
            else if (request is GetPrintInformationRequest)
                operation = new PrintDetailsContext((GetPrintInformationRequest) request);
            else if (request is GetPrintAttachmentsRequest)
                operation = new PrintDetailsContext((GetPrintAttachmentsRequest) request);
            else if (request is DeleteUploadRequest || request is GetExtensionManifestRequest)
                throw new DriverWrapperContracts.NotSupportedOperationException($"The driver API has no operation for \"{request.GetType().Name}\".");
            else
                throw new NotSupportedException($"Unsupported \"{request.GetType()}\".");
            return operation;
        }

        private void Load(string path)
        {
            AssemblyResolver.ResolveDependenciesOf(path);
            var assembly = Assembly.LoadFrom(path);
            // Single requires exactly one non-abstract type implementing IDriver. Zero or several
            // such types throw InvalidOperationException and leave any previous driver in place.
            Type driverType = assembly.GetTypes().Where(t => !t.IsAbstract && t.GetInterfaces().Contains(typeof (IDriver))).Single();
            // The driver type needs a public constructor that accepts the DriverContext built
            // here.
            _driver = (IDriver) Activator.CreateInstance(driverType, new DriverContext(_driverWrapperContext));
        }

        private void Unload()
        {
            // Unloading with no driver loaded does nothing.
            if (_driver == null)
                return;

            var disposable = _driver as IDisposable;
            if (disposable != null)
                disposable.Dispose();
            // Clearing the field lets a later Load install a fresh driver.
            _driver = null;
        }
    }
}
