/*
 * Hosts one driver or one monitor behind a single-instance service endpoint and turns each
 * incoming request into a call on the loaded wrapper. Each operation runs on its own long-running
 * task: it is registered in the operation table, executed, removed, and its response is sent back
 * through the callback channel by an OperationContext. Abort, pause, resume and processor queries
 * go straight to the driver wrapper, waiting briefly when nothing is loaded yet. Errors that must
 * end the host travel as FatalDriverException and are reported through FatalError, while lesser
 * failures become response statuses. The class is also its own service behavior, installing itself
 * as the error handler, and serves the wrapper contexts as IDriverHost.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;

using DriverHost.Configuration;
using DriverWrapperContracts;
using Nordeno.Threading;
using Zendeno;

namespace DriverHost
{
    /// <summary>
    /// One instance serves every call, and calls may run at the same time on pool threads without a
    /// synchronization context, which is why the operation table is a concurrent dictionary and
    /// disposal uses an interlocked flag.
    /// </summary>
    [ServiceBehavior(
        InstanceContextMode = InstanceContextMode.Single,
        ConcurrencyMode = ConcurrencyMode.Multiple,
        UseSynchronizationContext = false,
        IncludeExceptionDetailInFaults = true)]
    internal sealed class DriverHostService : IServiceContract, IErrorHandler, IServiceBehavior, IDriverHost, IDisposable
    {
        #region Fields

        private readonly ExecutionContext _context;
        private readonly LogBase _log;
        private IServiceCallbackContract _callbackChannel;

        /// <summary>
        /// 0 until Dispose runs, then 1; PerformCallback reads it to tell an expected aborted
        /// channel during shutdown from a real failure.
        /// </summary>
        private int _disposed;
        /// <summary>
        /// At most one of _driver and _monitor is set: a load request fails while either is
        /// present, and unload clears whichever is loaded.
        /// </summary>
        private DriverInstance _driver;
        private MonitorInstance _monitor;
        /// <summary>
        /// Running operations keyed by operation id, so delegated progress reports arriving on
        /// other dispatch threads can find their operation's context; an entry exists only while
        /// ExecuteOperation runs.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentDictionary<int, OperationContext> _operations = new System.Collections.Concurrent.ConcurrentDictionary<int, OperationContext>();

        #endregion

        #region Constructors

        public DriverHostService(LogBase log, ExecutionContext context)
        {
            _log = log;
            _context = context;
        }

        #endregion

        #region Fatal Driver Errors

        public event Action<Exception> FatalError;

        #endregion

        #region Driver

        /// <summary>
        /// Returns the loaded driver's wrapper, spinning for up to 20 seconds while neither a
        /// driver nor a monitor is present, so an abort, pause or resume sent right after a load
        /// can still reach it. With a monitor loaded the result is null and callers do nothing; if
        /// nothing appears in time, a FatalDriverException is thrown.
        /// </summary>
        private IDriverWrapper GetDriverWrapperAsync()
        {
            IDriverWrapper wrapper = _driver?.Wrapper;
            if (wrapper == null && _monitor == null)
            {
                TimeSpan timeout = TimeSpan.FromSeconds(20);
                SpinWait.SpinUntil(() =>
                {
                    wrapper = _driver?.Wrapper;
                    return wrapper != null || _monitor != null;
                }, timeout);
                if (wrapper == null && _monitor == null)
                {
                    throw new FatalDriverException($"The driver wrapper cannot be obtained within {timeout}.");
                }
            }
            return wrapper;
        }

        void IServiceContract.ExecuteOperationAsync(OperationRequest request)
        {
            // Mono dispatches the messages of a connection one after another: the operation runs beside the dispatch, so that
            // the service's requests for it (abort, pause, resume) reach the host while it runs. Its error goes where the
            // dispatcher takes it: the fault is logged, then the error handled.
            System.Threading.Tasks.Task.Factory.StartNew(() => ExecuteOperationAsync(request), System.Threading.Tasks.TaskCreationOptions.LongRunning).ContinueWith(task =>
            {
                // The private method only lets FatalDriverException escape, so this continuation
                // always has ProvideFault log it and then has HandleError raise FatalError.
                Message fault = null;
                ((IErrorHandler)this).ProvideFault(task.Exception.InnerException, MessageVersion.Default, ref fault);
                ((IErrorHandler)this).HandleError(task.Exception.InnerException);
            }, System.Threading.Tasks.TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Creates the callback channel on first use, registers an OperationContext for the request
        /// while it executes, then sends the response as the completion callback. Any failure,
        /// including one from the completion callback, leaves as a FatalDriverException carrying
        /// the base exception's message.
        /// </summary>
        private void ExecuteOperationAsync(OperationRequest request)
        {
            try
            {
                if (_callbackChannel == null)
                {
                    _callbackChannel = Configuration.Service.CreateCallbackChannel(_context.HostId, _context.CallbackPort);
                }
                using (var context = new OperationContext(this, request))
                {
                    // Registered before execution so delegated progress reported during the
                    // operation is forwarded; a repeated operation id overwrites the earlier
                    // entry.
                    _operations[request.OperationId] = context;
                    OperationResponse response;
                    try
                    {
                        response = ExecuteOperation(request);
                    }
                    finally
                    {
                        // Removed before the completion is sent, so a delegated report arriving
                        // afterwards is dropped instead of being numbered after the completion.
                        _operations.TryRemove(request.OperationId, out _);
                    }

                    context.NotifyCompleted(response);
                }
            }
            catch (FatalDriverException)
            {
                throw;
            }
            catch (Exception e)
            {
                throw new FatalDriverException($"Operation failed: {TaskHelper.GetBaseException(e).Message}");
            }
        }

        /// <summary>
        /// Dispatches by request type: LoadRequest creates a driver or monitor, UnloadRequest
        /// unloads and disposes it, and any other request goes to the loaded wrapper. Known
        /// exception types map to response statuses, FatalDriverException passes through, and any
        /// other exception becomes a RecoverableError response.
        /// </summary>
        private OperationResponse ExecuteOperation(OperationRequest request)
        {
            OperationResponse response = null;
            try
            {
                if (request is LoadRequest)
                {
                    if (_driver != null || _monitor != null)
                    {
                        throw new FatalDriverException("Another driver is already hosted by this instance.");
                    }

                    var loadRequest = (LoadRequest)request;
                    // DriverPath wins when both paths are set; the monitor is loaded only when the
                    // driver path is null or empty.
                    if (!string.IsNullOrEmpty(loadRequest.DriverPath))
                    {
                        // Version.Parse throws on a malformed API version, which the general catch
                        // below turns into a RecoverableError response.
                        var context = new DriverWrapperContext(this) { ApiVersion = Version.Parse(_context.ApiVersion), DeviceId = _context.DeviceId, DeviceModelId = _context.DeviceModelId };

                        _driver = new DriverInstance(context);
                        response = _driver.Load(loadRequest);
                    }
                    else if (!string.IsNullOrEmpty(loadRequest.MonitorPath))
                    {
                        var context = new MonitorWrapperContext(this) { ApiVersion = Version.Parse(_context.ApiVersion), DeviceId = _context.DeviceId, DeviceModelId = _context.DeviceModelId };
                        _monitor = new MonitorInstance(context);
                        response = _monitor.Load(loadRequest);
                    }
                    else
                    {
                        throw new FatalDriverException("Unspecified loading object.");
                    }
                }
                else if (request is UnloadRequest)
                {
                    var unloadRequest = (UnloadRequest)request;
                    // With nothing loaded, response stays null and the null check below makes the
                    // unload fatal.
                    if (_driver != null)
                    {
                        response = _driver.Unload(unloadRequest);

                        _driver.Dispose();
                        _driver = null;
                    }
                    else if (_monitor != null)
                    {
                        response = _monitor.Unload(unloadRequest);

                        _monitor.Dispose();
                        _monitor = null;
                    }
                }
                else
                {
                    if (_driver != null)
                    {
                        response = _driver.Wrapper.ExecuteOperation(request);
                    }
                    else if (_monitor != null)
                    {
                        response = _monitor.Wrapper.ExecuteOperation(request);
                    }
                    else
                    {
                        throw new FatalDriverException("Cannot execute operation when neither driver nor monitor are loaded.");
                    }
                }
                if (response == null)
                {
                    throw new FatalDriverException("Operation must return a response.");
                }
                // Completed is always accepted; PartiallyCompleted is accepted unless the caller
                // waits for completion without allowing a partial one. For example,
                // PartiallyCompleted with WaitForCompletion true and WaitCanPartiallyComplete
                // false throws here, and the general catch turns it into a RecoverableError
                // response, as it does for every other status.
                if (response.Status != OperationStatus.Completed && (response.Status != OperationStatus.PartiallyCompleted || (request.WaitForCompletion && !request.WaitCanPartiallyComplete)))
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, "Unexpected operation status '{0}'.", response.Status));
                }
            }
            catch (TimeoutException e)
            {
                response = new OperationResponse { Status = OperationStatus.TimedOut, FailureReason = TaskHelper.GetBaseException(e).Message };
            }
            catch (AlreadyProcessedException e)
            {
                response = new OperationResponse { Status = OperationStatus.AlreadyProcessed, FailureReason = TaskHelper.GetBaseException(e).Message };
            }
            catch (NotSupportedOperationException e)
            {
                response = new OperationResponse { Status = OperationStatus.NotSupportedOperation, FailureReason = TaskHelper.GetBaseException(e).Message };
            }
            catch (OperationCanceledException e)
            {
                response = new OperationResponse { Status = OperationStatus.Aborted, FailureReason = TaskHelper.GetBaseException(e).Message };
            }
            catch (FatalDriverException)
            {
                throw;
            }
            catch (Exception e)
            {
                response = new OperationResponse { Status = OperationStatus.RecoverableError, FailureReason = TaskHelper.GetBaseException(e).Message };
            }

            return response;
        }

        void IServiceContract.AbortOperationAsync(int operationId)
        {
            IDriverWrapper driverWrapper = GetDriverWrapperAsync();
            driverWrapper?.AbortOperationAsync(operationId);
        }

        void IServiceContract.PauseOperationAsync(int operationId)
        {
            IDriverWrapper driverWrapper = GetDriverWrapperAsync();
            driverWrapper?.PauseOperationAsync(operationId);
        }

        void IServiceContract.ResumeOperationAsync(int operationId)
        {
            IDriverWrapper driverWrapper = GetDriverWrapperAsync();
            driverWrapper?.ResumeOperationAsync(operationId);
        }

        /// <summary>
        /// With a monitor loaded this yields an empty array rather than null.
        /// </summary>
        ProcessorInformation[] IServiceContract.GetProcessors()
        {
            IDriverWrapper driverWrapper = GetDriverWrapperAsync();
            return driverWrapper?.Processors ?? Array.Empty<ProcessorInformation>();
        }

        void IServiceContract.NotifyDelegatedOperationProgressChanged(int operationId, string report)
        {
            // The progress of an operation delegated to the service is the progress of the delegating operation.
            if (_operations.TryGetValue(operationId, out OperationContext context))
            {
                context.NotifyDelegatedProgressChanged(report);
            }
        }

        #endregion

        #region IErrorHandler

        /// <summary>
        /// Unwraps a TargetInvocationException, raises FatalError only for FatalDriverException,
        /// and returns false in every case.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "This exception will be thrown to the client without any question so it doesn't matter.")]
        bool IErrorHandler.HandleError(Exception error)
        {
            // Mono hands the invoked method's TargetInvocationException to HandleError.
            error = (error as System.Reflection.TargetInvocationException)?.InnerException ?? error;
            if (error is FatalDriverException)
            {
                FatalError?.Invoke(error);
            }

            return false;
        }

        /// <summary>
        /// Logs each error by its base exception; a FaultException already carries its own fault
        /// and is left alone, and any other error becomes a DriverFaultContract fault whose reason
        /// is the base exception's message.
        /// </summary>
        void IErrorHandler.ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            Log.Error("{0}: {1}", error.GetBaseException().GetType().Name, error.GetBaseException().Message);

            if (error is FaultException)
            {
                return;
            }

            var faultContract = new DriverFaultContract();
            var faultException = new FaultException<DriverFaultContract>(faultContract, error.GetBaseException().Message);

            fault = Message.CreateMessage(version, faultException.CreateMessageFault(), "http://vendor.example/DriverHostService/DriverFaultContract");
        }

        #endregion

        #region IServiceBehavior

        void IServiceBehavior.AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
            // No binding parameters.
        }

        void IServiceBehavior.ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // Adding this object to every channel dispatcher is what routes dispatch errors into
            // HandleError and ProvideFault.
            foreach (ChannelDispatcherBase channelDispatcherBase in serviceHostBase.ChannelDispatchers)
            {
                ((ChannelDispatcher)channelDispatcherBase).ErrorHandlers.Add(this);
            }
        }

        void IServiceBehavior.Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // No behavior validations.
        }

        #endregion

        #region IDriverHost

        public LogBase Log => _log;

        /// <summary>
        /// Runs an action on the callback channel and translates its faults: not-supported and
        /// timeout faults become the exceptions ExecuteOperation maps to NotSupportedOperation and
        /// TimedOut, a driver fault becomes DriverException, and any other failure is fatal.
        /// </summary>
        void IDriverHost.PerformCallback(Action<IServiceCallbackContract> action)
        {
            try
            {
                action(_callbackChannel);
            }
            catch (FaultException<NotSupportedOperationFaultContract> e)
            {
                throw new DriverWrapperContracts.NotSupportedOperationException(e.Message);
            }
            catch (FaultException<TimeoutFaultContract> e)
            {
                throw new TimeoutException(e.Message);
            }
            catch (FaultException<DriverFaultContract> e)
            {
                throw new DriverException(e.Message);
            }
            catch (CommunicationObjectAbortedException e) when (_disposed != 0)
            {
                Log.Warning("Driver callback failed: {0}", e);
            }
            catch (Exception e)
            {
                throw new FatalDriverException("Driver callback failed.", e);
            }
        }

        #endregion

        #region IDispose

        /// <summary>
        /// The compare-exchange lets only the first call proceed; later or concurrent calls return
        /// at once.
        /// </summary>
        public void Dispose()
        {
            if (System.Threading.Interlocked.CompareExchange(ref _disposed, 1, 0) != 0)
            {
                return;
            }

            if (_driver != null)
            {
                _driver.Dispose();
                _driver = null;
            }
            if (_monitor != null)
            {
                _monitor.Dispose();
                _monitor = null;
            }
        }

        #endregion
    }
}
