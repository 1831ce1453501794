/*
 * Runs a device driver in a separate host process, loading it on first use and unloading it when
 * idle, when the host stops, or when loading fails. Public operations build a contract request
 * inside a lambda and hand it to DispatchRequest, which goes through DoDriverIO onto the
 * DriverTaskScheduler. DoDriverIOCore then counts the request as active, loads the driver on
 * demand and runs the lambda through the DriverRequestDispatcher over the service channel. Loading
 * is one shared initialization task that moves _readiness through the Readiness stages and fills
 * the ProcessorAllocator. Unloading always runs as an exclusive, non-cancelable scheduler task
 * ending in CleanUp, and an inactivity timer queues that unload once no request is active.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using Nordeno.Threading;

namespace Print3dService
{
    /// <summary>
    /// Owns the per-device driver state: host process, channel, request dispatcher, readiness stage
    /// and processor list. Failures are reported through DriverStateChanged and
    /// GetAsyncFailureReason, and IsBusy reflects the task scheduler.
    /// </summary>
    sealed class DriverContext: DriverContextBase, IDisposable, IDriverEventDispatcher
    {        
        /// <summary>
        /// Flags each request passes to DoDriverIO. Concurrent is zero, so it means that neither
        /// flag is set. Exclusive makes the scheduler run the task with
        /// DriverTaskOptions.Exclusive. Vital makes a failure of the request's action be recorded
        /// through HandleDriverFailure before it is rethrown.
        /// </summary>
        [Flags]
        private enum RequestType : uint
        {
            Concurrent = 0,
            Exclusive = 1,
            Vital = 2,
        }

        readonly IDriverCallbackDispatcher _callbackDispatcher;
        readonly Device _device;
        readonly Driver _driver;
        readonly IDriverHostContext _driverHostContext;

        /// <summary>
        /// Holds the processors reported by the driver and which operation holds each of them.
        /// RetrieveProcessors and InitializeExtensionOnce fill it. Processors are released through
        /// the dispatcher's ProcessorsReleased event or through ReleaseProcessors.
        /// </summary>
        readonly ProcessorAllocator _processorAllocator = new ProcessorAllocator();

        /// <summary>
        /// Runs every driver request and every unload. Dispose sets it to null, which is how a
        /// second Dispose call is recognized.
        /// </summary>
        DriverTaskScheduler _taskScheduler;
        /// <summary>
        /// Current load stage. UnloadDriverExclusively compares it by order, so the Readiness
        /// values must stay ascending.
        /// </summary>
        Readiness _readiness;
        /// <summary>
        /// Exception from the last failed load or vital request, exposed by GetAsyncFailureReason.
        /// It is cleared when a new load attempt starts.
        /// </summary>
        Exception _failureReason;

        /// <summary>
        /// The shared load attempt. Concurrent callers of LoadDriverOnDemand all wait on the one
        /// task stored here, which yields null on success or the captured failure.
        /// </summary>
        Task<ExceptionDispatchInfo> _initializationTask;
        DriverHostProcess _hostProcess;
        DriverHost.IServiceContract _channel;
        DriverRequestDispatcher _requestDispatcher;

        /// <summary>
        /// One-shot timer that unloads the driver after a quiet period. It is created and disposed
        /// only while _activityLock is held.
        /// </summary>
        Timer _inactivityTimer;
        /// <summary>
        /// Number of requests currently inside DoDriverIOCore, changed with Interlocked. The moves
        /// from 0 to 1 and from 1 to 0 stop and start the inactivity timer.
        /// </summary>
        int _activeRequests;
        readonly object _activityLock = new object();

        /// <summary>
        /// Takes the device and configuration from the owning queue context and computes
        /// DriverCapabilities once. Nothing is loaded until the first request.
        /// </summary>
        public DriverContext(IQueueContext ownerContext, IDriverCallbackDispatcher callbackDispatcher, Driver driver, IDriverHostContext driverHostContext) : base(ownerContext)
        {
            _callbackDispatcher = callbackDispatcher;
            _device = ownerContext.Device;
            _driver = driver;
            _driverHostContext = driverHostContext;
            _taskScheduler = new DriverTaskScheduler(ownerContext.Configuration);
            DriverCapabilities = _driver.GetCapabilitiesFor(_device);
        }

        /// <summary>
        /// Unloads synchronously, failing any running requests first, and only then disposes the
        /// scheduler. The order matters because the unload itself runs on that scheduler.
        /// </summary>
        public void Dispose()
        {
            if (_taskScheduler != null)
            {
                UnloadDriver(UnloadDriverOptions.CancelRunningTasks);
                _taskScheduler.Dispose();
                _taskScheduler = null;
            }            
        }

        /// <summary>
        /// Releases the connection resources in order: inactivity timer, channel, host process,
        /// initialization task. Each release is guarded separately, so a failing close is only
        /// logged as a warning and does not stop the others. Each field is nulled in a finally
        /// block either way, and the method ends with _readiness set to Unloaded.
        /// </summary>
        void CleanUp()
        {
            // Taken under the lock so it cannot interleave with DoDriverIOCore starting a new
            // timer.
            lock(_activityLock) StopInactivityMonitor();
            
            if (_channel != null)
                try
                {
                    Zendeno.Utilities.CloseConnection((ICommunicationObject) _channel);
                }
                catch (Exception e)
                {
                    e = TaskHelper.GetBaseException(e);
                    Log.Warning("{0}: {1}", e.GetType().Name, e.Message);
                }
                finally
                {
                    _channel = null;
                }

            if (_hostProcess != null)
                try
                {
                    _hostProcess.Dispose();
                }
                catch (Exception e)
                {
                    e = TaskHelper.GetBaseException(e);
                    Log.Warning("{0}: {1}", e.GetType().Name, e.Message);
                }
                finally
                {
                    _hostProcess = null;
                }

            if (_initializationTask != null)
                try
                {
                    // Task.Dispose throws if the task has not completed. That case is logged and
                    // the field is still cleared.
                    _initializationTask.Dispose();
                }
                catch (Exception e)
                {
                    e = TaskHelper.GetBaseException(e);
                    Log.Warning("{0}: {1}", e.GetType().Name, e.Message);
                }
                finally
                {
                    _initializationTask = null;
                }

            _readiness = Readiness.Unloaded;
        }

        /// <summary>
        /// Returns false once Dispose has cleared the scheduler.
        /// </summary>
        public override bool IsBusy => _taskScheduler?.IsBusy ?? false;

        /// <summary>
        /// Called only while _activityLock is held, and does nothing if a timer already exists.
        /// After DriverInactivityTimeout the timer queues a background unload. Because its period
        /// is infinite, it never fires a second time.
        /// </summary>
        void StartInactivityMonitor()
        {
            if(_inactivityTimer != null)
                return;
            _inactivityTimer = new Timer(_ =>
            {
                UnloadDriver(UnloadDriverOptions.Async);
            }, null, Configuration.DriverInactivityTimeout, Timeout.InfiniteTimeSpan);
        }

        /// <summary>
        /// Callers hold _activityLock while the timer is disposed.
        /// </summary>
        void StopInactivityMonitor()
        {
            TimerHelper.CompleteCallbacksAndDispose(ref _inactivityTimer);
        }

        /// <summary>
        /// Stores the exception as given for GetAsyncFailureReason, logs its base exception and
        /// raises DriverStateChanged. It does not unload the driver itself; the callers decide
        /// that.
        /// </summary>
        void HandleDriverFailure(Exception e)
        {
            _failureReason = e;
            e = TaskHelper.GetBaseException(e);
            Log.FatalError("Unrecoverable driver failure: {0}: {1}", e.GetType().Name, e.Message);
            RaiseDriverStateChanged();
        }

        /// <summary>
        /// Returns only once the driver is loaded, or throws. When the stage is Unloaded it builds
        /// an initialization task that advances _readiness through HostStarted,
        /// ConnectionEstablished, Loaded and Ready. Every caller, including one that found the
        /// driver already loading or ready, then waits on the stored task, and a load failure is
        /// rethrown to each of them.
        /// </summary>
        void LoadDriverOnDemand()
        {
            if (_readiness == Readiness.Unloaded)
            {
                // Started on TaskScheduler.Default with LongRunning, so the load runs on its own
                // thread outside the driver scheduler while the requesting thread waits for it.
                var initializationTask = new Task<ExceptionDispatchInfo>(() =>
                {
                    using (ConfigurationHelper.CreateTaskActionWrapper(Configuration))
                    {
                        try
                        {
                            // clear driver failure
                            _failureReason = null;

                            // The API version is read before anything is started, and it is passed
                            // to the host process below.
                            var apiVersion = _driver.GetApiVersion();

                            // ensures the driver can only be loaded if the device is supported
                            _driver.EnsureSupported(_device);
                            Log.Trace("Starting driver...");
                            _hostProcess = new DriverHostProcess(
                                DriverHostRole.DriverHost,
                                Configuration,
                                (Zendeno.Log)Log,
                                _driverHostContext);
                            // If the host process exits, pending requests are failed and a
                            // background unload is queued.
                            _hostProcess.Stopped += () =>
                            {
                                UnloadDriver(UnloadDriverOptions.Async
                                             | UnloadDriverOptions.StoppedUnexpectedly
                                             | UnloadDriverOptions.CancelRunningTasks);
                            };
                            // Starts the host with the API version, the device Id and the ModelId.
                            // Until the stage reaches ConnectionEstablished, a failure unloads
                            // without sending an unload request.
                            _hostProcess.StartAsync(apiVersion, _device.Id, _device.ModelId);
                            _readiness = Readiness.HostStarted;

                            _requestDispatcher = new DriverRequestDispatcher(OwnerContext, _callbackDispatcher);
                            // Opens the callback host for this process and ties its Abort to the
                            // process's Stopped event, so the callback host is aborted when the
                            // process stops.
                            _hostProcess.Stopped += DriverHost.Configuration.Service.OpenCallbackHost(_hostProcess.Id, _hostProcess.CallbackPort, _requestDispatcher).Abort;
                            var factory = DriverHost.Configuration.Service.CreateChannelFactory(
                                _hostProcess.Id, _hostProcess.Port,
                                _requestDispatcher);

                            _channel = factory.CreateChannel();

                            // From ConnectionEstablished onward, unloading sends an UnloadRequest
                            // over this channel before cleaning up.
                            _requestDispatcher.ConnectToHost(_channel);

                            _readiness = Readiness.ConnectionEstablished;

                            // Runs directly on the dispatcher rather than through DispatchRequest,
                            // because this code is itself the load that DispatchRequest would wait
                            // for.
                            LoadDriverIntoHost();
                            _readiness = Readiness.Loaded;

                            RetrieveProcessors();
                            Log.Trace("Started driver.");
                            _readiness = Readiness.Ready;
                            return null; // no error
                        }
                        catch (Exception e)
                        {
                            // On any failure the exception is recorded, and an unload that fails
                            // pending requests is queued rather than run here. The captured
                            // ExceptionDispatchInfo lets each waiting caller rethrow with the
                            // original stack trace.
                            HandleDriverFailure(e);
                            UnloadDriver(UnloadDriverOptions.Async | UnloadDriverOptions.CancelRunningTasks);

                            return ExceptionDispatchInfo.Capture(e);
                        }
                    }
                }, CancellationToken.None, TaskCreationOptions.LongRunning);

                // Stores the new task only if no task is stored yet. If another caller got there
                // first, this task is dropped without being started and the caller waits on the
                // existing one. Only the winner sets Initializing and starts its task.
                Interlocked.CompareExchange(ref _initializationTask, initializationTask, null);
                if (_initializationTask == initializationTask)
                {
                    _readiness = Readiness.Initializing;
                    _initializationTask.Start(TaskScheduler.Default);
                }
            }

            // Every caller waits at most DriverInitializationTimeout. On timeout it throws, but
            // the initialization task keeps running.
            if (!_initializationTask.Wait(Configuration.DriverInitializationTimeout))
                throw new TimeoutException(Configuration.FormatUIString(Resources.Common.DriverResponseTimeout, Configuration.DriverInitializationTimeout));

            // A null result means success; otherwise the captured failure is rethrown here.
            _initializationTask.Result?.Throw();
        }

        /// <summary>
        /// Asks the host to load the driver DLL, allowing DriverLoadTimeout for the operation.
        /// </summary>
        void LoadDriverIntoHost()
        {
            Log.Trace("Loading driver into host...");
            _requestDispatcher.DoRequest(context =>
            {
                context.OperationTimeout = Configuration.DriverLoadTimeout;
                var request = new DriverWrapperContracts.LoadRequest
                {
                    OperationId = context.OperationId,
                    DriverPath = _driver.DriverDll
                };
                context.ExecuteOperation(request);
            });
        }

        /// <summary>
        /// Reads the driver's processors within one dispatcher request, validates them, keeps them
        /// only for function drivers, drops duplicate Ids and passes the list to the allocator. For
        /// example, three processors of which two share an Id give a list of two and a duplicate
        /// warning.
        /// </summary>
        void RetrieveProcessors()
        {
            Log.Trace("Retrieving available processors...");
            IEnumerable<ProcessorInformationDto> processors = null;

            _requestDispatcher.DoRequest(context =>
            {
                var processorsCore = context.Processors;

                Log.Trace($"Found {processorsCore.Count()} processor(s) in the {_driver}");

                // Validation runs before the function-driver check, so invalid processors fail the
                // load even for a driver whose processors would be ignored.
                ValidateProcessors(processorsCore);
                if (!_driver.IsFunction && processorsCore.Any())
                {
                    Log.Warning($"Ignored unexpected processors from the {_driver}");
                    processorsCore = Enumerable.Empty<Zendeno.ProcessorInformation>();
                }

                // Distinct by Id keeps the first processor seen for each Id. ToImmutableList fixes
                // the result, so the count comparison below works on a materialized list.
                processors = processorsCore.Select(p => p.Convert()).Distinct(ProcessorInformationDto.EqualityComparerById).ToImmutableList();

                if (processors.Count() != processorsCore.Count())
                    Log.Warning($"Ignored duplicate processors from the {_driver}");
            });

            // LoadDriverOnce reads the allocator's Processors and treats null as meaning that no
            // load has filled it yet.
            _processorAllocator.Update(processors);

            // Subscribed on the dispatcher created by this load, so processors released through it
            // go back to the allocator for the operation that held them.
            _requestDispatcher.ProcessorsReleased += (operationId, processorIds) => _processorAllocator.Release(operationId, processorIds);
        }

        /// <summary>
        /// Throws DriverLogicErrorException at the first processor with an empty Id, an empty
        /// CategoryId or a null or empty display name. An Id equal to its CategoryId only logs a
        /// warning.
        /// </summary>
        void ValidateProcessors(IEnumerable<Zendeno.ProcessorInformation> processors)
        {
            foreach (var processor in processors)
            {
                if (processor.Id == Guid.Empty)
                    throw new DriverLogicErrorException("Unspecified processor identifier.");

                if(processor.CategoryId == Guid.Empty)
                    throw new DriverLogicErrorException("Unspecified processor category.");

                if (string.IsNullOrEmpty(processor.DisplayName))
                    throw new DriverLogicErrorException("Unspecified processor display name.");

                if (processor.Id == processor.CategoryId)
                    Log.Warning("Processor '{0}' identifier and category has the same value {1}", processor.DisplayName, processor.Id);
            }
        }

        /// <summary>
        /// Runs DoDriverIOCore on the driver scheduler, as an exclusive task only when the
        /// Exclusive flag is set.
        /// </summary>
        void DoDriverIO(Action action, RequestType type)
        {
            _taskScheduler.ExecuteTask(() => DoDriverIOCore(action, type), type.HasFlag(RequestType.Exclusive) ? DriverTaskOptions.Exclusive : default(DriverTaskOptions));
        }

        /// <summary>
        /// Keeps the driver loaded while the action runs and manages the idle timer around it.
        /// </summary>
        void DoDriverIOCore(Action action, RequestType type)
        {
            try
            {
                // The first active request, moving the count from 0 to 1, stops the idle timer so
                // the driver is not unloaded underneath it.
                if (Interlocked.Increment(ref _activeRequests) == 1)
                    lock (_activityLock) StopInactivityMonitor();

                // May block while another caller's load finishes, and throws if the load fails or
                // times out. The finally block still balances the counter.
                LoadDriverOnDemand();

                try
                {
                    action();
                }
                catch (Exception e)
                {
                    // Only vital requests record a driver failure; the exception is rethrown in
                    // every case.
                    if (type.HasFlag(RequestType.Vital))
                        HandleDriverFailure(e);
                    throw;
                }
            }
            finally
            {                
                // When the last request leaves, moving the count from 1 to 0, the count is checked
                // again under the lock because another request may have incremented it in between.
                // The timer starts only if the driver is fully Ready, so a failed or unloaded
                // driver is not timed.
                if (Interlocked.Decrement(ref _activeRequests) == 0)
                    lock(_activityLock)
                        if (_activeRequests == 0 && _readiness == Readiness.Ready)
                            StartInactivityMonitor();
            }
        }

        /// <summary>
        /// Overload without a cancellation token. The Notify methods, NotifyEvent and DeleteUpload
        /// use it.
        /// </summary>
        [Obsolete("request must be cancelable")]
        void DispatchRequest(Action<DriverRequestContext> request, RequestType type)
        {
            DoDriverIO(() => _requestDispatcher.DoRequest(request), type);
        }

        void DispatchRequest(Action<DriverRequestContext> request, RequestType type, CancellationToken cancellationToken)
        {
            DoDriverIO(() => _requestDispatcher.DoRequest(request, cancellationToken), type);
        }

        /// <summary>
        /// Used by Process to pass its caller's operation id on to the dispatcher.
        /// </summary>
        void DispatchRequest(Action<DriverRequestContext> request,
                             RequestType type,
                             CancellationToken cancellationToken,
                             int operationId)
        {
            DoDriverIO(() => _requestDispatcher.DoRequest(request, cancellationToken, operationId), type);
        }

        /// <summary>
        /// Triggers a load through an empty concurrent request, but only while the allocator has no
        /// processor list yet.
        /// </summary>
        void LoadDriverOnce()
        {
            if (_processorAllocator.Processors == null)
            {
                DoDriverIO(() => { }, RequestType.Concurrent);
            }
        }

        /// <summary>
        /// Configures how driver was unloaded.
        /// </summary>
        [Flags]
        private enum UnloadDriverOptions
        {
            /// <summary>
            /// Unload in the background.
            /// </summary>
            Async = 1,

            /// <summary>
            /// Driver stopped unexpectedly.
            /// </summary>
            StoppedUnexpectedly = 2,

            /// <summary>
            /// Force cancel of all running tasks to ensure driver unloaded independent of them.
            /// </summary>
            CancelRunningTasks = 4,
        }

        /// <summary>
        /// Entry point for every unload. With CancelRunningTasks, pending dispatcher requests are
        /// failed first so the exclusive task does not have to wait for them to finish. The unload
        /// itself is always exclusive and non-cancelable, run inline or, with Async, queued in the
        /// background.
        /// </summary>
        void UnloadDriver(UnloadDriverOptions options)
        {
            if (options.HasFlag(UnloadDriverOptions.CancelRunningTasks))
                _requestDispatcher?.FailAllRequests(Resources.Common.OperationForciblyAborted);

            var flags = DriverTaskOptions.Exclusive | DriverTaskOptions.NonCancelable;
            // The async form is used by the timer callback, the host's Stopped handler and the
            // load failure path. Dispose uses the synchronous form.
            if(options.HasFlag(UnloadDriverOptions.Async))
                _taskScheduler.ExecuteTaskAsync(UnloadDriverExclusively, flags);
            else
                _taskScheduler.ExecuteTask(UnloadDriverExclusively, flags);
        }

        /// <summary>
        /// Does nothing if the stage is already Unloaded, so repeated unload requests after the
        /// first do nothing.
        /// </summary>
        void UnloadDriverExclusively()
        {
            if (_readiness == Readiness.Unloaded)
                return;

            Log.Trace("Stopping driver...");
            var previousReadiness = _readiness;
            _readiness = Readiness.Unloaded;
            // An unload request is sent only when a channel exists, that is from
            // ConnectionEstablished upward. A failure while in HostStarted (value 2) goes straight
            // to CleanUp.
            if (previousReadiness >= Readiness.ConnectionEstablished)
            {
                try
                {
                    _requestDispatcher.DoRequest(context =>
                    {
                        context.OperationTimeout = Configuration.DriverUnloadTimeout;

                        var request = new DriverWrapperContracts.UnloadRequest
                        {
                            OperationId = context.OperationId
                        };
                        context.ExecuteOperation(request);
                    });
                }
                catch(Exception e)
                {
                    e = TaskHelper.GetBaseException(e);
                    Log.Error("{0}: {1}", e.GetType().Name, e.Message);
                }
            }
            CleanUp();
            Log.Trace("Stopped driver.");
        }

        /// <summary>
        /// Tells the driver that a device was added, as an exclusive, vital request with
        /// DriverInitializationTimeout. A driver that does not support the operation is accepted.
        /// Any other failure is recorded as a driver failure and rethrown.
        /// </summary>
        public void NotifyDeviceAdded()
        {
            DispatchRequest(context =>
                {
                    context.OperationTimeout = Configuration.DriverInitializationTimeout;

                    var request = new DriverWrapperContracts.DeviceAddedRequest
                    {
                        OperationId = context.OperationId
                    };
                    try
                    { 
                        context.ExecuteOperation(request);
                    }
                    catch (DriverWrapperContracts.NotSupportedOperationException)
                    {
                        // it is OK to be not supported
                    }
                },
                RequestType.Exclusive | RequestType.Vital);
        }

        /// <summary>
        /// Follows the same pattern as NotifyDeviceAdded, for attaching to the device.
        /// </summary>
        public void NotifyAttachToDevice()
        {
            DispatchRequest(context =>
            {
                context.OperationTimeout = Configuration.DriverInitializationTimeout;

                var request = new DriverWrapperContracts.AttachToDeviceRequest
                {
                    OperationId = context.OperationId
                };
                try
                {
                    context.ExecuteOperation(request);
                }
                catch (DriverWrapperContracts.NotSupportedOperationException)
                {
                    // it is OK to be not supported
                }
            },
                RequestType.Exclusive | RequestType.Vital);            
        }

        /// <summary>
        /// Skips the call with a warning when the driver cannot detach properly. Otherwise it sends
        /// the detach request as an exclusive, vital request with DriverDeinitializationTimeout.
        /// </summary>
        public void NotifyDetachFromDevice()
        {
            if (!_driver.CanDetachDeviceProperly())
            {
                Log.Warning("Skipped detaching from the device because current driver can't do it properly.");
                return;
            }
            DispatchRequest(context =>
            {
                context.OperationTimeout = Configuration.DriverDeinitializationTimeout;

                var request = new DriverWrapperContracts.DetachFromDeviceRequest
                {
                    OperationId = context.OperationId
                };
                try
                {
                    context.ExecuteOperation(request);
                }
                catch (DriverWrapperContracts.NotSupportedOperationException)
                {
                    // it is OK to be not supported
                }
            },
                RequestType.Exclusive | RequestType.Vital);            
        }

        /// <summary>
        /// Like the detach request, this uses DriverDeinitializationTimeout and accepts drivers
        /// that do not support the operation.
        /// </summary>
        public void NotifyDeviceRemoval()
        {
            DispatchRequest(context =>
            {
                context.OperationTimeout = Configuration.DriverDeinitializationTimeout;

                var request = new DriverWrapperContracts.DeviceRemovalRequest
                {
                    OperationId = context.OperationId
                };
                try
                {
                    context.ExecuteOperation(request);
                }
                catch (DriverWrapperContracts.NotSupportedOperationException)
                {
                    // it is OK to be not supported
                }
            },
                RequestType.Exclusive | RequestType.Vital);                    
        }

        /// <summary>
        /// Runs a processing operation concurrently under the caller's operation id and token.
        /// Progress goes to progressHandler, and a null handler sets ProgressDisabled in the
        /// request. The response is captured inside the lambda and returned after DispatchRequest
        /// completes.
        /// </summary>
        public DriverWrapperContracts.ProcessResponse Process(int operationId,
                                                              Action<string> progressHandler,
                                                              CancellationToken cancellationToken,
                                                              string inputDirectory, string outputDirectory, Guid[] processors,
                                                              bool uploadScheduled)
        {
            DriverWrapperContracts.ProcessResponse response = null;
            DispatchRequest(context =>
            {
                context.OperationTimeout = Configuration.DriverProcessTimeout;
                context.ProgressChanged = progressHandler;

                var request = new DriverWrapperContracts.ProcessRequest
                {
                    OperationId = context.OperationId,
                    InputDirectory = inputDirectory,
                    OutputDirectory = outputDirectory,
                    ProcessorIds = processors,
                    UploadScheduled = uploadScheduled,
                    ProgressDisabled = progressHandler == null
                };

                response = context.ExecuteOperation<DriverWrapperContracts.ProcessResponse>(request);
            }, RequestType.Concurrent, cancellationToken, operationId);

            return response;
        }

        /// <summary>
        /// Sends an upload request for inputDirectory with DriverUploadTimeout and returns the
        /// driver's response. Progress is reported through progressHandler.
        /// </summary>
        public DriverWrapperContracts.UploadResponse Upload(
            Action<string> progressHandler,
            CancellationToken cancellationToken, 
            string inputDirectory)
        {
            DriverWrapperContracts.UploadResponse response = null;
            DispatchRequest(context =>
            {
                context.OperationTimeout = Configuration.DriverUploadTimeout;
                context.ProgressChanged = progressHandler;

                var request = new DriverWrapperContracts.UploadRequest
                {
                    OperationId = context.OperationId,
                    InputDirectory = inputDirectory
                };
                
                response = context.ExecuteOperation<DriverWrapperContracts.UploadResponse>(request);
            }, RequestType.Concurrent, cancellationToken);

            return response;
            
        }

        /// <summary>
        /// Prints the upload named by uploadId with DriverPrintTimeout. The print-details handler
        /// is added to the context's PrintDetailsStateChanged event, and isPaused becomes the
        /// context's pause callback.
        /// </summary>
        public void Print(Action<string> progressHandler,
                          CancellationToken cancellationToken,
                          string uploadId,
                          string attachmentsOutputDirectory,
                          string informationOutputDirectory,
                          Action<DriverWrapperContracts.PrintDetailsState> printDetailsStateChanged,
                          Func<bool> isPaused)
        {
            DispatchRequest(context =>
                            {
                                context.OperationTimeout = Configuration.DriverPrintTimeout;
                                context.ProgressChanged = progressHandler;
                                context.PrintDetailsStateChanged += printDetailsStateChanged;
                                context.IsPausedCallback = isPaused;
                
                                var request = new DriverWrapperContracts.PrintRequest
                                {
                                    OperationId = context.OperationId,
                                    UploadId = uploadId,
                                    AttachmentsOutputDirectory = attachmentsOutputDirectory,
                                    InformationOutputDirectory = informationOutputDirectory
                                };
                              
                                context.ExecuteOperation(request);
                             },
                            RequestType.Concurrent, 
                            cancellationToken);
        }

        /// <summary>
        /// Accepts only NotifyCustomEventRequest and throws NotSupportedOperationException for any
        /// other request type. The event is forwarded as a CustomEventRequest, and its output is
        /// wrapped as a NotifyCustomEventResponse. No operation timeout or token is set here.
        /// </summary>
        public DriverWrapperContracts.NotifyEventResponse NotifyEvent(DriverWrapperContracts.NotifyEventRequest request)
        {
            var outerRequest = request as DriverWrapperContracts.NotifyCustomEventRequest;
            if (outerRequest == null)
                throw new DriverWrapperContracts.NotSupportedOperationException();

            DriverWrapperContracts.NotifyEventResponse outerResponse = null;
            DispatchRequest(context =>
            {
                var innerRequest = new DriverWrapperContracts.CustomEventRequest
                {
                    OperationId = context.OperationId,
                    EventId = outerRequest.EventId,
                    InputData = outerRequest.InputData
                };

                var innerResponse = context.ExecuteOperation<DriverWrapperContracts.CustomEventResponse>(innerRequest);

                outerResponse = new DriverWrapperContracts.NotifyCustomEventResponse
                {
                    OutputData = innerResponse.OutputData
                };
            }, RequestType.Concurrent);
            return outerResponse;
        }

        /// <summary>
        /// Returns the exception stored by HandleDriverFailure, or null if there has been none
        /// since the last load attempt started.
        /// </summary>
        public Exception GetAsyncFailureReason() => _failureReason;

        /// <summary>
        /// Innermost step of ProcessRequest. Both the request data and the reply are plain strings,
        /// sent with DriverProcessRequestTimeout.
        /// </summary>
        string ProcessRequestCore(CancellationToken cancellationToken, string data)
        {
            DriverWrapperContracts.ProcessRequestResponse response = null;
            DispatchRequest(context =>
            {
                context.OperationTimeout = Configuration.DriverProcessRequestTimeout;

                var request = new DriverWrapperContracts.ProcessRequestRequest
                {
                    OperationId = context.OperationId,
                    Data = data
                };

                response = context.ExecuteOperation<DriverWrapperContracts.ProcessRequestResponse>(request);
            }, RequestType.Concurrent, cancellationToken);

            return response.Data;
        }

        /// <summary>
        /// Times the request for the Performance counters. A cancellation through the caller's own
        /// token is passed on without being recorded as an exception, any other exception is
        /// recorded, and EndProcessRequest runs in every case.
        /// </summary>
        string ProfileProcessRequest(CancellationToken cancellationToken, string data)
        {
            var sw = new Stopwatch();
            sw.Start();

            Exception exception = null;
            Performance.BeginProcessRequest();
            try
            {
                return ProcessRequestCore(cancellationToken, data);
            }
            catch (OperationCanceledException e) when (e.CancellationToken == cancellationToken)
            {
                throw;
            }
            catch (Exception e)
            {
                exception = e;
                throw;
            }
            finally
            {
                sw.Stop();
                Performance.EndProcessRequest(sw.Elapsed, exception);
            }
        }

        /// <summary>
        /// Records the request size, the reply size and any exception when telemetry is enabled.
        /// The tracker stays null when telemetry is off, and a using block over null is allowed, so
        /// one code path serves both cases.
        /// </summary>
        string CollectTelemetryForProcessRequest(CancellationToken cancellationToken, string data)
        {
            Nordeno.TelemetryServices.Tracking.IOperationTelemetryTracker operationsTracker = null;
            if (Telemetry.IsEnabled)
            {
                operationsTracker = Telemetry.Tracker.TrackOperation("ProcessRequest");
                operationsTracker.Metrics["RequestSize"] = data.Length;
            }
            using (operationsTracker) //to close the operation measurement in any case
            {
                try
                {
                    var response = ProfileProcessRequest(cancellationToken, data);

                    // ReplySize is recorded only for a non-null reply.
                    if (Telemetry.IsEnabled && response != null)
                        operationsTracker.Metrics["ReplySize"] = response.Length;

                    return response;
                }
                catch (Exception ex)
                {
                    if (Telemetry.IsEnabled)
                        Telemetry.Tracker.TrackException(ex);
                    throw;
                }
            }
        }

        /// <summary>
        /// The call goes through telemetry first, then profiling, then the dispatched request.
        /// </summary>
        public string ProcessRequest(CancellationToken cancellationToken, string data)
        {
            return CollectTelemetryForProcessRequest(cancellationToken, data);
        }

        public DriverCapabilities DriverCapabilities { get; }

        [Obsolete("The processors may be provided by already unloaded/crashed driver instance thus new instance may return different processors. Probably entire operation should fail if one of the involved drivers failed.")]
        public IEnumerable<ProcessorInformationDto> GetProcessorsAsync()
        {
            // HACK: this doesn't guarantee driver is already loaded because of the asynchronous process invocation
            LoadDriverOnce();

            return _processorAllocator.Processors;
        }

        /// <summary>
        /// Allocates an operation id and the requested processors inside a driver request, which
        /// also loads the driver if needed. If the allocator reports Occupied, or throws before
        /// setting a result (the result starts as Occupied), the id is returned to the dispatcher
        /// and -1 is reported.
        /// </summary>
        public ProcessorAllocationResult AllocateProcessors(IEnumerable<Guid> processorIds, out int operationId)
        {
            var allocatedOperationId = -1;
            var allocationResult = ProcessorAllocationResult.Occupied;

            DoDriverIO(() =>
            {
                allocatedOperationId = _requestDispatcher.AllocateOperationId();
                try
                {
                    allocationResult = _processorAllocator.Allocate(allocatedOperationId, processorIds);
                }
                finally
                {
                    if (allocationResult == ProcessorAllocationResult.Occupied)
                    {
                        _requestDispatcher.TryReleaseOperationId(allocatedOperationId);
                        allocatedOperationId = -1;
                    }
                }
            }, RequestType.Concurrent);

            operationId = allocatedOperationId;
            return allocationResult;
        }

        /// <summary>
        /// Releases directly through the allocator, without the scheduler and without loading the
        /// driver.
        /// </summary>
        public void ReleaseProcessors(int operationId) => _processorAllocator.Release(operationId);

        /// <summary>
        /// Runs a resource control action, handing the dispatched request to ProfileControlResource
        /// as a delegate. Output properties are copied to PropertyDto values and are null when the
        /// response carries none.
        /// </summary>
        public void ControlResource(Action<string> progressHandler, CancellationToken cancellationToken,
            string resourceName, string action,
            KeyValuePair<string, string>[] actionParameters, KeyValuePair<string, string>[] actionItems,
            string outputDirectory,
            out IEnumerable<PropertyDto> outputProperties)
        {
            DriverWrapperContracts.ControlResourceResponse response = null;

            ProfileControlResource(
                () => DispatchRequest(context =>
                {
                    context.ProgressChanged = progressHandler;

                    var request = new DriverWrapperContracts.ControlResourceRequest
                    {
                        OperationId = context.OperationId,
                        ResourceName = resourceName,
                        Action = action,
                        InputParameters = actionParameters,
                        InputItems = actionItems,
                        OutputDirectory = outputDirectory
                    };

                    response = context.ExecuteOperation<DriverWrapperContracts.ControlResourceResponse>(request);
                }, RequestType.Concurrent, cancellationToken));

            outputProperties = response.OutputProperties?.Select(p => new PropertyDto
            {
                Name = p.Name,
                Value = p.Value
            }).ToArray();
        }

        /// <summary>
        /// Throws NotSupportedOperationException when the driver's API version lacks
        /// execute-operation support. Otherwise it dispatches the request with the caller's
        /// timeout.
        /// </summary>
        public void GetPrintInformation(CancellationToken cancellationToken,
                                                TimeSpan timeout,
                                                string uploadId,
                                                string outputDirectory)
        {
            if (!DriverWrapperContracts.Configuration.DoesApiSupportExecuteOperation(_driver.GetApiVersion()))
                throw new DriverWrapperContracts.NotSupportedOperationException(Resources.Common.DriverCannotProvidePrintInformation);

            DriverWrapperContracts.GetPrintInformationResponse response = null;
            DispatchRequest(context =>
            {
                context.OperationTimeout = timeout; 

                var request = new DriverWrapperContracts.GetPrintInformationRequest
                {
                    OperationId = context.OperationId,
                    UploadId = uploadId,
                    OutputDirectory = outputDirectory
                };

                response = context.ExecuteOperation<DriverWrapperContracts.GetPrintInformationResponse>(request);
            }, RequestType.Concurrent, cancellationToken);
        }

        /// <summary>
        /// Result of GetPrintAttachments: a completion flag and the driver's log.
        /// </summary>
        public struct PrintAttachmentsStatus
        {
            public bool Complete { get; set; }
            public string Log { get; set; }
        }

        /// <returns>status whose Complete is true if processing completed successfully</returns>
        public PrintAttachmentsStatus GetPrintAttachments(CancellationToken cancellationToken,
                                                   bool waitForCompletion,
                                                   TimeSpan timeout,
                                                   string uploadId,
                                                   string outputDirectory)
        {
            // Needs the same API support as GetPrintInformation. The request always allows partial
            // completion, and Complete is true only when the response status is Success.
            if (!DriverWrapperContracts.Configuration.DoesApiSupportExecuteOperation(_driver.GetApiVersion()))
                throw new DriverWrapperContracts.NotSupportedOperationException(Resources.Common.DriverCannotProvidePrintAttachments);
            
            DriverWrapperContracts.GetPrintAttachmentsResponse response = null;

            DispatchRequest(context =>
            {
                context.OperationTimeout = timeout;

                var request = new DriverWrapperContracts.GetPrintAttachmentsRequest
                {
                    WaitForCompletion = waitForCompletion,
                    WaitCanPartiallyComplete = true,
                    OperationId = context.OperationId,
                    UploadId = uploadId,
                    OutputDirectory = outputDirectory
                };

                response = context.ExecuteOperation<DriverWrapperContracts.GetPrintAttachmentsResponse>(request);
            }, RequestType.Concurrent, cancellationToken);

            return new PrintAttachmentsStatus
            {
                Complete = response.Status == DriverWrapperContracts.OperationStatus.Success,
                Log = response.Log
            };
        }

        /// <summary>
        /// Deletes an upload with the caller's timeout and accepts drivers that do not support the
        /// operation.
        /// </summary>
        public void DeleteUpload(TimeSpan timeout, string uploadId)
        {
            DispatchRequest(context =>
            {
                context.OperationTimeout = timeout;

                var request = new DriverWrapperContracts.DeleteUploadRequest
                {
                    OperationId = context.OperationId,
                    UploadId = uploadId
                };

                try
                {
                    context.ExecuteOperation(request);
                }
                catch(DriverWrapperContracts.NotSupportedOperationException)
                {
                    // it is OK to be not supported
                }
            }, RequestType.Concurrent);
        }

        /// <summary>
        /// Raised by HandleDriverFailure after a load or a vital request fails.
        /// </summary>
        public event Action DriverStateChanged;

        void RaiseDriverStateChanged()
        {
            DriverStateChanged?.Invoke();
        }

        /// <summary>
        /// Load stages in ascending order; UnloadDriverExclusively compares them with &gt;=.
        /// </summary>
        enum Readiness
        {
            Unloaded = 0,
            Initializing,
            HostStarted,
            ConnectionEstablished,
            Loaded,
            Ready
        }

        /// <summary>
        /// Asks this filter driver for its extension manifest against the function driver's
        /// processors. ProcessorListUpdater combines the input processors with the added and
        /// removed ones, and null lists from the driver count as empty. Added processors lose any
        /// CanUpload flag and are then registered in this context's allocator, which happens only
        /// when something was added or removed.
        /// </summary>
        public FilterDriverManifest InitializeExtensionOnce(CancellationToken cancellationToken,
                                                            Driver functionDriver,
                                                            IEnumerable<ProcessorInformationDto> processorsWithoutExtension) // these processors having no extension attached when this method is called.
        {
            DriverWrapperContracts.GetExtensionManifestResponse response = null;

            DispatchRequest(context =>
            {
                var request = new DriverWrapperContracts.GetExtensionManifestRequest
                {
                    OperationId = context.OperationId,
                    Processors = processorsWithoutExtension.Select(p => p.Convert()).ToArray(),
                    // The descriptor of the host driver to filter.
                    TargetDriverId = functionDriver.Id,
                    TargetDriverVersion = functionDriver.Version
                };

                response = context.ExecuteOperation<DriverWrapperContracts.GetExtensionManifestResponse>(request);
            }, RequestType.Concurrent, cancellationToken);

            var manifest = new FilterDriverManifest
            {
                CanControlResource = response.CanControlResource,
                CanProcessRequest = response.CanProcessRequest
            };

            var processorListUpdater = new ProcessorListUpdater
            {
                InputProcessors = processorsWithoutExtension,
                AddedProcessors = (response.AddedProcessors ?? Enumerable.Empty<Zendeno.ProcessorInformation>()).Select(p => p.Convert()).ToImmutableList(),
                RemovedProcessorIds = response.RemovedProcessorIds ?? Enumerable.Empty<Guid>()
            };
            processorListUpdater.Run();

            if (processorListUpdater.AddedProcessors.Any() || processorListUpdater.RemovedProcessorIds.Any())
            {
                Log.Trace($"Found {processorListUpdater.AddedProcessors.Count()} processor(s) " +
                          $"({processorListUpdater.NewProcessors.Count()} added, " +
                          $"{processorListUpdater.RemovedProcessorIds.Count()} removed, " +
                          $"{processorListUpdater.SubstitutedProcessors.Count()} substituted) " +
                          $"in the {_driver}");

                foreach (var processor in processorListUpdater.AddedProcessors)
                {
                    var flags = (Zendeno.ProcessorFlags)processor.Flags;
                    // upload is allowed only for top-level filter.
                    // so, if there is CanUpload flag, just remove it and write warning to log
                    if (flags.HasFlag(Zendeno.ProcessorFlags.CanUpload))
                    {
                        Log.Warning($"Ignored {nameof(Zendeno.ProcessorFlags.CanUpload)} capability for the processor {processor.DisplayName} ({processor.Id})");
                        // Clears only the CanUpload bit and keeps every other flag.
                        processor.Flags &= ~(uint)Zendeno.ProcessorFlags.CanUpload;
                    }
                }

                _processorAllocator.Update(processorListUpdater.AddedProcessors);
            }

            manifest.Processors = processorListUpdater.OutputProcessors;
            return manifest;
        }

        /// <summary>
        /// Returns the dispatcher's cancellation token for the given operation.
        /// </summary>
        public CancellationToken GetCancellationTokenForOperationDelegator(int operationId)
        {
            var token = _requestDispatcher.GetCancellationToken(operationId);
            return token;
        }
        /// <summary>
        /// Goes straight to the channel, without the scheduler and without on-demand loading, so
        /// the driver must already be connected.
        /// </summary>
        public void NotifyDelegatedOperationProgressChanged(int operationId, string report)
        {
            _channel.NotifyDelegatedOperationProgressChanged(operationId, report);
        }
    }
}
