/*
 * Hosts the print service as one WCF instance that takes concurrent calls, and holds the state its
 * partial parts share: configuration, log, object manager, file server and server connection
 * manager. The constructor builds these, starts the notifier, restores the stored objects and
 * starts their queues. Dispose stops the queues in parallel, then the notifier, then the file
 * server. The class also reports health, provides the access checks the operations rely on, and
 * maps exceptions to contract faults. ServiceFaultBehavior makes sure those faults leave the
 * service with their code and action.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading.Tasks;
using Nordeno.Security;
using Nordeno.Threading;
using Zendeno;
using Zendeno.Telemetry;

namespace Print3dService
{
    /// <summary>
    /// The print service: serves <see cref="IServiceContract"/> and <see cref="IFileTransferContract"/> over the objects of the <see cref="ObjectManager"/>.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single, ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
    internal sealed partial class Service : IServiceContract, IFileTransferContract, IServerContext, ISecurityContext, IDisposable
    {
        private readonly Configuration _configuration;
        private readonly LogBase _log;
        private readonly ObjectManager _objectManager;
        private readonly FileServer _fileServer;
        private readonly ServerConnectionManager _serverConnectionManager;
        /// <summary>
        /// Guarded by its own lock. The object manager's event fills it, and an acknowledged health
        /// query clears it.
        /// </summary>
        private readonly List<CorruptedStorageException> _corruptedObjects = new List<CorruptedStorageException>();

        /// <summary>
        /// Restores the objects from the storage and starts the queues.
        /// </summary>
        public Service(Configuration configuration, LogBase log)
        {
            _configuration = configuration;
            _log = log;
            _serverConnectionManager = new ServerConnectionManager(configuration.MachineId);
            _objectManager = new ObjectManager(this);
            // Subscribed before the restore, so corruption found while restoring is recorded too.
            _objectManager.CorruptedObjectFound += (sender, e) => AddCorruptedObject(e);
            _fileServer = new FileServer(configuration, log, _objectManager);
            // Started before restoring and starting queues, so the collection exists for any
            // notification queued from then on.
            StartNotifier();

            _objectManager.RestoreFromStorage();
            foreach (var queue in _objectManager.Queues)
                queue.Start(Queue.StartReason.Restored);
        }

        /// <summary>
        /// Stops the queues, the notifications and the file server.
        /// </summary>
        public void Dispose()
        {
            // ForEach returns only once every queue has stopped. The notifier then sends what
            // remains, and the file server goes last.
            Parallel.ForEach(_objectManager.Queues, queue => queue.Stop(Queue.StopReason.Shutdown));
            StopNotifier();
            _fileServer.Dispose();
        }

        #region Health

        /// <summary>
        /// Gets or sets whether the service found that it was not stopped properly last time.
        /// </summary>
        public bool UnexpectedShutdown { get; set; }

        /// <summary>
        /// Records a storage corruption, reported by <see cref="QueryHealthParameters"/> until acknowledged.
        /// </summary>
        public void AddCorruptedObject(CorruptedStorageException error)
        {
            lock (_corruptedObjects)
                _corruptedObjects.Add(error);
        }

        private QueryHealthResult QueryHealth(QueryHealthParameters parameters)
        {
            var result = new QueryHealthResult { UnexpectedShutdown = UnexpectedShutdown };
            // Read and cleared under one lock, so a corruption added between the report and the
            // clear cannot be lost unreported.
            lock (_corruptedObjects)
            {
                result.StorageCorruption = _corruptedObjects.Any();
                if (parameters.Acknowledged)
                {
                    _corruptedObjects.Clear();
                    // The shutdown flag resets only on acknowledgement, so it is reported until
                    // then.
                    UnexpectedShutdown = false;
                }
            }

            // Null QueueIds means all queues; listed ids are looked up directly, and no View right
            // is checked here.
            var queues = parameters.QueueIds != null ? parameters.QueueIds.Select(_objectManager.GetQueue) : _objectManager.Queues;
            result.QueuesWithMisconfiguredDriver = queues
                .Where(q => q.GetAsyncDriverManagerState(DriverStateDetails.None).DriverStates.Any(s => !s.Driver.IsStateValid()))
                .Select(q => q.Id).ToArray();
            return result;
        }

        #endregion

        #region IServerContext

        public Configuration Configuration => _configuration;

        public LogBase Log => _log;

        /// <summary>
        /// Notifications go through this same instance's queue.
        /// </summary>
        public IServerNotifier Notifier => this;

        public IFileServer FileServer => _fileServer;

        public IPerformanceMonitor Performance => _configuration.Peformance;

        public ITelemetryService Telemetry => _configuration.Telemetry;

        public IServerConnectionManager ServerConnectionManager => _serverConnectionManager;

        /// <summary>
        /// Gets the enabled extension drivers, none while filter drivers are disabled.
        /// </summary>
        public IEnumerable<Driver> GetExtensions()
        {
            // Enabled extension drivers sorted by load order and copied to an array, or none while
            // filter drivers are disabled.
            return _configuration.Storage.FilterDriverEnabled
                ? _objectManager.Drivers.Where(d => d.IsExtension && d.Enabled).OrderBy(d => d, Driver.LoadOrderComparer).ToArray()
                : Enumerable.Empty<Driver>();
        }

        #endregion

        #region ISecurityContext

        public bool AccessCheck(ServerRights desiredRights, AccessCheckOptions options, WindowsIdentity userIdentity)
        {
            // The Demand methods below ignore the result and pass ThrowOnFailure, so a denial has
            // to surface as an exception.
            return _objectManager.GetAccessControl().AccessCheck(userIdentity, desiredRights, options);
        }

        public bool AccessCheck(Queue queue, QueueRights desiredRights, AccessCheckOptions options, WindowsIdentity userIdentity)
        {
            return queue.GetAccessControl().AccessCheck(userIdentity, desiredRights, options);
        }

        public bool AccessCheck(Job job, JobRights desiredRights, AccessCheckOptions options, WindowsIdentity userIdentity)
        {
            return job.GetAccessControl().AccessCheck(userIdentity, desiredRights, options);
        }

        /// <summary>
        /// Gets the caller's identity; with no identity on the wire (Mono's NetTcp without security) the call runs as the service.
        /// </summary>
        private static WindowsIdentity CallerIdentity
        {
            get
            {
                var identity = ServiceSecurityContext.Current?.WindowsIdentity;
                // An anonymous identity or one with a zero token also falls back to the server
                // identity.
                return identity == null || identity.IsAnonymous || identity.Token == IntPtr.Zero ? SecurityHelper.ServerIdentity : identity;
            }
        }

        private void DemandServer(ServerRights rights) => AccessCheck(rights, AccessCheckOptions.ThrowOnFailure, CallerIdentity);

        private Queue DemandQueue(Guid queueId, QueueRights rights)
        {
            // The queue is looked up before the rights check, so an unknown id fails before any
            // access is checked.
            var queue = _objectManager.GetQueue(queueId);
            AccessCheck(queue, rights, AccessCheckOptions.ThrowOnFailure, CallerIdentity);
            return queue;
        }

        private Job DemandJob(Queue queue, Guid jobId, JobRights rights)
        {
            // The job is looked up in the given queue only, and then checked against its own
            // access control.
            var job = queue.GetJob(jobId);
            AccessCheck(job, rights, AccessCheckOptions.ThrowOnFailure, CallerIdentity);
            return job;
        }

        #endregion

        #region Faults

        /// <summary>
        /// Runs an operation, turning its exception into the fault of the contract.
        /// </summary>
        private T Invoke<T>(Func<T> operation)
        {
            try
            {
                return operation();
            }
            catch (Exception e)
            {
                throw ToFault(e);
            }
        }

        /// <summary>
        /// Runs the action through the generic overload, returning a dummy result so both share one
        /// fault mapping.
        /// </summary>
        private void Invoke(Action operation) => Invoke(() => { operation(); return true; });

        /// <summary>
        /// Runs an operation on the thread pool for a Begin/End pair or a task-based operation.
        /// </summary>
        private Task<T> InvokeAsync<T>(Func<T> operation, AsyncCallback callback, object state)
        {
            // The state goes to the TaskCompletionSource so the returned task's AsyncState is the
            // caller's, as a Begin/End pair needs.
            var completion = new TaskCompletionSource<T>(state);
            _configuration.ExecuteAsync(operation).ContinueWith(task =>
            {
                // A fault maps through ToFault, and a cancellation becomes an
                // OperationCanceledFaultContract fault.
                if (task.IsFaulted)
                    completion.SetException(ToFault(task.Exception));
                else if (task.IsCanceled)
                    completion.SetException(ToFault(new OperationCanceledException()));
                else
                    completion.SetResult(task.Result);
                // The callback runs after the task is completed, so End can read the result
                // without blocking.
                callback?.Invoke(completion.Task);
            }, TaskScheduler.Default);
            return completion.Task;
        }

        private static T EndInvoke<T>(IAsyncResult result)
        {
            try
            {
                // GetResult rethrows the stored exception itself rather than an
                // AggregateException; since that is already a FaultException, ToFault returns it
                // unchanged.
                return ((Task<T>)result).GetAwaiter().GetResult();
            }
            catch (Exception e)
            {
                throw ToFault(e);
            }
        }

        /// <summary>
        /// Maps an exception to the fault named in the contract; its code and action carry the fault contract's name,
        /// which clients match where the runtime (Mono) delivers untyped faults.
        /// </summary>
        private static FaultException ToFault(Exception exception)
        {
            // Unwraps to the base exception first. An UnauthorizedAccessException from
            // DemandServer then reaches the client with the code UnauthorizedAccessFaultContract,
            // and an unmatched exception becomes ServiceFaultContract.
            var e = TaskHelper.GetBaseException(exception);
            switch (e)
            {
                case FaultException fault:
                    return fault;
                case ObjectNotFoundException notFound:
                    return CreateFault(new NoSuchObjectFaultContract { ObjectId = notFound.ObjectId }, NoSuchObjectFaultContract.Action, e.Message);
                case UnauthorizedAccessException _:
                    return CreateFault(new UnauthorizedAccessFaultContract(), UnauthorizedAccessFaultContract.Action, e.Message);
                case TimeoutException _:
                    return CreateFault(new TimeoutFaultContract(), TimeoutFaultContract.Action, e.Message);
                case OperationCanceledException _:
                    return CreateFault(new OperationCanceledFaultContract(), OperationCanceledFaultContract.Action, e.Message);
                default:
                    return CreateFault(new ServiceFaultContract(), ServiceFaultContract.Action, e.Message);
            }
        }

        private static FaultException CreateFault<T>(T detail, string action, string message)
        {
            // The code's name is the detail type's name in the service namespace, and the
            // exception message becomes the reason.
            return new FaultException(new FaultReason(message), new FaultCode(typeof(T).Name, ServiceComponentNames.Namespace), action);
        }

        #endregion
    }

    /// <summary>
    /// Answers a contract fault with its code and action: Mono's dispatcher otherwise answers every exception as an internal fault.
    /// </summary>
    internal sealed class ServiceFaultBehavior : IServiceBehavior, IErrorHandler
    {
        public void AddBindingParameters(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase, Collection<ServiceEndpoint> endpoints, BindingParameterCollection bindingParameters)
        {
        }

        public void ApplyDispatchBehavior(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
            // Added to every channel dispatcher, so all endpoints share this handler.
            foreach (var dispatcher in serviceHostBase.ChannelDispatchers.OfType<ChannelDispatcher>())
                dispatcher.ErrorHandlers.Add(this);
        }

        public void Validate(ServiceDescription serviceDescription, ServiceHostBase serviceHostBase)
        {
        }

        public bool HandleError(Exception error) => false;

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            // An exception thrown through reflection arrives wrapped, so the inner exception is
            // used instead.
            if (error is TargetInvocationException)
                error = error.InnerException;
            // Keeps a fault another handler already made, and leaves errors that aren't
            // FaultExceptions to the runtime.
            if (fault != null || !(error is FaultException faultException))
                return;
            // Mono's duplex client takes a reply by the request's action, as its own internal faults have it.
            var action = Type.GetType("Mono.Runtime") != null ? OperationContext.Current?.IncomingMessageHeaders.Action : faultException.Action;
            fault = Message.CreateMessage(version, MessageFault.CreateFault(faultException.Code, faultException.Reason), action);
        }
    }
}
