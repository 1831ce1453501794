using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;

using Nordeno.CodeMaintenance;
using Nordeno.Threading;
using Nordeno.Linq;

using DriverHost;
using DriverWrapperContracts;

using Zendeno;

namespace Print3dService
{
	/// <summary>
	/// Host callbacks may run concurrently on any thread. They are not posted to a synchronization
	/// context, whose thread may be blocked in DriverRequestContext waiting for these very
	/// callbacks. State here therefore lives in a concurrent map or changes through Interlocked.
	/// </summary>
	[CallbackBehavior(
		ConcurrencyMode = ConcurrencyMode.Multiple,
		UseSynchronizationContext = false,
		IncludeExceptionDetailInFaults = true
	)]
	/// <summary>
	/// Сonnects operation requests from one context with handling in another context.
	/// </summary>
	/// <threadsafety instance="true" />
	internal sealed class DriverRequestDispatcher: DriverHost.IServiceCallbackContract, IEndpointBehavior, IErrorHandler
	{
		// ------------ Fields ------------

		private readonly IDriverCallbackDispatcher _callbackDispatcher;
		private readonly ConcurrentDictionary<int, DriverRequestContext> _operations = EnumerableEx.CreateConcurrentDictionary<int, DriverRequestContext>();
		private DriverHost.IServiceContract _channel;
		/// <summary>
		/// Static: one counter serves all dispatchers in the process, while the in-use check covers
		/// only this instance's map.
		/// </summary>
		private static int _nextOperationId;

		// ------------ Constructors ------------

		/// <summary>Creates a new instance of the <see cref="DriverRequestDispatcher"/> class.</summary>
		public DriverRequestDispatcher(IQueueContext ownerContext, IDriverCallbackDispatcher callbackDispatcher)
		{
			OwnerContext = ownerContext;
			_callbackDispatcher = callbackDispatcher;
		}

		// ------------ Properties ------------

		private IQueueContext OwnerContext { get; }

		private Configuration Configuration
		{
			get { return OwnerContext.Configuration; }
		}

		private IFileServer FileServer
		{
			get { return OwnerContext.FileServer; }
		}

		// ------------ Public methods ------------

		/// <summary>Connects to the driver host endpoint.</summary>
		/// <param name="channel">Driver host service channel.</param>
		public void ConnectToHost(DriverHost.IServiceContract channel)
		{
			_channel = channel;
		}

		/// <summary>
		/// Provides a way for the object which owns this service to fail any new
		/// or current requests which are waiting to be sent to the driver host.
		/// </summary>
		/// <param name="reason">Failure reason.</param>
		public void FailAllRequests(string reason)
		{
			// FailOperation marks every context forcibly aborted, so DoRequest leaves it
			// registered and later host events for it are dropped. Enumerating the concurrent map
			// does not throw while other threads add or remove entries.
			var response = new OperationResponse
			{
				Status        = OperationStatus.ServiceError,
				FailureReason = reason
			};

			foreach (var pair in _operations)
			{
				// this should be safe and not require any synchronization
				// because the context will remove itself
				pair.Value.FailOperation(response);
			}
		}

		/// <summary>
		/// Requests asynchronous abortion of all the running workflows, without
		/// waiting for all of them to complete.
		/// </summary>
		public void AbortAllRequestsAsync()
		{
			// note: asynchronous interface is needed
			// to quickly finish execution of a RemoteInvoke method
			// (if we don't break it, a remote process may become unresponsive until
			// the workflow is completely aborted)

			foreach (var pair in _operations)
			{
				// this should be safe and not require any synchronization
				// because the context will remove itself
				pair.Value.AbortOperationAsync();
			}
		}

		/// <summary>Indicates whether the operation identifier is valid.</summary>
		/// <param name="operationId">Operation identifier.</param>
		/// <returns><see langword="true"/> if the identifier value is valid, <see langword="false"/> otherwise.</returns>
		/// <remarks>
		/// <note>
		/// Valid identifiers are positive. Zero identifier is reserved for requests sent by the driver to inform the
		/// daemon of a server event and needed to correctly indicate the progress of the corresponding server
		/// requests. Negative identifiers are sent by the not-successful print details block state
		/// change events.
		/// </note>
		/// </remarks>
		public static bool IsValidOperationId(int operationId)
		{
			return operationId >= 1;
		}

		/// <summary>
		/// Allocates a new operation identifier.
		/// </summary>
		/// <returns>The new operation identifier.</returns>
		[SuppressMessage("Microsoft.Concurrency", "CA8001:AvoidCodeWithUnclearConcurrencyContract", Justification = "Interlocked instead of lock here behaves absolutely fine")]
		public int AllocateOperationId()
		{
			// Interlocked.Increment wraps from Int32.MaxValue to Int32.MinValue. Such a value
			// resets the counter to 0, unless another thread already moved it, and the loop
			// retries, so the next id is 1. Ids still in this map, such as forcibly aborted ones,
			// are skipped.
			int value;
			for (;;)
			{
				value = Interlocked.Increment(ref _nextOperationId);

				if (value < 1)
				{
					Interlocked.CompareExchange(ref _nextOperationId, 0, value);
					continue;
				}

				if (_operations.ContainsKey(value))
				{
					continue;
				}

				break;
			}

			return value;
		}

		/// <summary>
		/// Releases previously allocated operation identifier.
		/// </summary>
		/// <param name="operationId">Operation identifier.</param>
		/// <exception cref="System.ArgumentException">
		/// <paramref name="operationId" /> is invalid.
		/// </exception>
		[SuppressMessage("Microsoft.Concurrency", "CA8001:AvoidCodeWithUnclearConcurrencyContract", Justification = "Interlocked instead of lock here behaves absolutely fine")]
		public void TryReleaseOperationId(int operationId)
		{
			if (!IsValidOperationId(operationId))
			{
				throw new ArgumentException(@"Invalid operation identifier: " + operationId, nameof(operationId));
			}

			// Rolls the counter back only when the released id is the latest one handed out. With
			// the counter at 7, releasing 7 sets it to 6, so 7 is reused next; releasing 5 changes
			// nothing.
			Interlocked.CompareExchange(ref _nextOperationId, operationId - 1, operationId);
		}

		/// <summary>
		/// Executes a request for the specified operation.
		/// </summary>
		/// <param name="request"><see cref="DriverRequestContext"/> of the operation.</param>
		[Obsolete("all requests must be cancelable")]
		public void DoRequest(Action<DriverRequestContext> request)
		{
			DoRequest(request, CancellationToken.None, 0);
		}

		/// <summary>
		/// Executes a request for the specified operation.
		/// </summary>
		/// <param name="request"><see cref="DriverRequestContext"/> of the operation.</param>
		/// <param name="cancellationToken">
		/// A <see cref="CancellationToken"/> to monitor for cancellation requests.
		/// </param>
		public void DoRequest(Action<DriverRequestContext> request, CancellationToken cancellationToken)
		{
			DoRequest(request, cancellationToken, 0);
		}

		/// <summary>
		/// Executes a request for the specified operation.
		/// </summary>
		/// <param name="request"><see cref="DriverRequestContext"/> of the operation.</param>
		/// <param name="cancellationToken">
		/// A <see cref="CancellationToken"/> to watch for cancellation requests.
		/// </param>
		/// <param name="operationId">Operation identifier.</param>
		[SuppressMessage("Microsoft.Performance", "CA1816:CallGCSuppressFinalizeCorrectly", Justification = "Refactor highly recommends CallGCSuppressFinalizeCorrectly() which makes zero sense for my classes.")]
		public void DoRequest(Action<DriverRequestContext> request, CancellationToken cancellationToken, int operationId)
		{
			// Zero asks for a fresh id. An explicit id must be positive and not currently
			// registered.
			if (operationId == 0)
			{
				operationId = AllocateOperationId();
			}
			else if (!IsValidOperationId(operationId))
			{
				throw new ArgumentException(@"Invalid operation identifier: " + operationId, nameof(operationId));
			}

			var context = new DriverRequestContext(Configuration, _channel, cancellationToken, operationId);

			if (!_operations.TryAdd(operationId, context))
			{
				throw new ArgumentException("Another operation already uses this identifier: " + operationId, nameof(operationId));
			}

			try
			{
				request(context);
			}
			finally
			{
				// A forcibly aborted context stays registered, which keeps its id reserved. Late
				// host callbacks then find it and are ignored instead of failing as an unknown id.
				if (!context.ForciblyAborted)
				{
					if (_operations.TryRemove(operationId, out context))
					{
						context.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Gets the <see cref="CancellationToken"/> for an operation.
		/// </summary>
		/// <param name="operationId">The operation ID.</param>
		/// <exception cref="LogicErrorException">
		/// <paramref name="operationId"/> references an operation that is not
		/// currently being executed.
		/// </exception>
		public CancellationToken GetCancellationToken(int operationId)
		{
			DriverRequestContext request;
			// Only operations still running, or left behind after a forced abort, can be looked
			// up.
			if (!_operations.TryGetValue(operationId, out request))
			{
				throw new LogicErrorException("This operation cannot be linked to.");
			}
			return request.CancellationToken;
		}

		private void NotifyOperationEvent(int operationId, Action<DriverRequestContext> action)
		{
			DriverRequestContext context;

			// An unknown id throws here, and ProvideFault turns that into a DriverFaultContract
			// fault for the host.
			if (!_operations.TryGetValue(operationId, out context))
			{
				throw new ArgumentException(@"Invalid operation identifier: " + operationId, nameof(operationId));
			}

			// one of the threads dispatching the operation events may be in the
			// middle of unlinking the service from job's event dispatcher
			// while another is still dispatching messages to it
			// that's why we should check the ForciblyAborted property here
			if (!context.ForciblyAborted)
			{
				action(context);
			}
		}

		void DriverHost.IServiceCallbackContract.NotifyOperationCompleted(int operationId, int orderNo, OperationResponse response)
		{
			NotifyOperationEvent(operationId, context => context.NotifyOperationCompleted(orderNo, response));
		}

		void DriverHost.IServiceCallbackContract.NotifyOperationProgressChanged(int operationId, int orderNo, OperationProgressDto progress)
		{
			NotifyOperationEvent(operationId, context => context.NotifyOperationProgressChanged(orderNo, progress.XmlReport));
		}
		
		/// <summary>Occurs when a driver releases processors and they become available for other operations.</summary>
		public event Action<int, Guid[]> ProcessorsReleased;

		void DriverHost.IServiceCallbackContract.NotifyDeviceStateChanged(DriverHost.DeviceStateDto state)
		{
			_callbackDispatcher.NotifyDeviceStateChanged(state);
		}

		void DriverHost.IServiceCallbackContract.NotifyProcessorsReleased(int operationId, Guid[] processorIds)
		{
			ProcessorsReleased(operationId, processorIds);
		}

		void DriverHost.IServiceCallbackContract.NotifyPropertiesChanged(DriverWrapperContracts.Property[] properties)
		{
			_callbackDispatcher.NotifyPropertyChanged(properties);
		}

		private Job TryGetJobByUploadId(string uploadId)
		{
			// Only jobs whose upload has been received match. With no match the result is null.
			return OwnerContext.GetJobs(j => j.Status.HasFlag(JobStatus.DataUploadReceived) && j.UploadId == uploadId).FirstOrDefault();
		}

		PrintRequest DriverHost.IServiceCallbackContract.TryGetPrintRequest(string uploadId)
		{
			Job job = TryGetJobByUploadId(uploadId);

			if (job == null)
			{
				return null;
			}

			// The directories are opened with write access for the driver. OperationId -1 ties
			// later state notifications to the job rather than to a request context.
			return new PrintRequest
			{
				AttachmentsOutputDirectory = FileServer.GetFileBatch(job, KnownFileBatch.IncompletePrintAttachments, FileBatchAccess.Write).BaseDirectory,
				InformationOutputDirectory = FileServer.GetFileBatch(job, KnownFileBatch.PrintInformation, FileBatchAccess.Write).BaseDirectory,
				UploadId = uploadId,
				OperationId = -1
			};
		}

		void DriverHost.IServiceCallbackContract.NotifyPrintDetailsStateChanged(string uploadId, int operationId, PrintDetailsState state)
		{
			// special identifier for a notification that the state change was permitted by ValidatePrintDetailsState

			if (operationId == -1)
			{
				// A notification for an upload with no matching job is dropped.
				Job job = TryGetJobByUploadId(uploadId);

				if (job != null)
				{
					job.Queue.PrintDetails.HandleStateChanged(job, state);
				}
			}
			else
			{
				NotifyOperationEvent(operationId, context => context.NotifyPrintDetailsStateChanged(state));
			}
		}

		NotifyEventResponse DriverHost.IServiceCallbackContract.NotifyEvent(NotifyEventRequest request)
		{
			return _callbackDispatcher.NotifyEvent(request);
		}

		OperationResponse DriverHost.IServiceCallbackContract.DelegateOperation(OperationRequest request)
		{
			return _callbackDispatcher.DelegateOperation(request);
		}

		// ------------ IEndpointBehavior interface ------------

		void IEndpointBehavior.Validate(ServiceEndpoint endpoint)
		{
		}

		void IEndpointBehavior.AddBindingParameters(ServiceEndpoint endpoint, BindingParameterCollection bindingParameters)
		{
		}

		void IEndpointBehavior.ApplyDispatchBehavior(ServiceEndpoint endpoint, EndpointDispatcher endpointDispatcher)
		{
			// Registered on both the service side and the duplex callback runtime, so exceptions
			// thrown by these callbacks reach the host as typed faults.
			endpointDispatcher.ChannelDispatcher.ErrorHandlers.Add(this);
		}

		void IEndpointBehavior.ApplyClientBehavior(ServiceEndpoint endpoint, ClientRuntime clientRuntime)
		{
			clientRuntime.CallbackDispatchRuntime.ChannelDispatcher.ErrorHandlers.Add(this);
		}

		/// <summary>
		/// Returning true keeps WCF from aborting the session and instance context after an error.
		/// </summary>
		bool IErrorHandler.HandleError(Exception error) => true;

		/// <summary>
		/// Checks run in order. Existing faults pass unchanged, then come not-supported,
		/// cancellation and timeout, and any other error becomes DriverFaultContract. Each kind
		/// gets its own action string so the host can tell them apart.
		/// </summary>
		void IErrorHandler.ProvideFault(Exception error, MessageVersion version, ref Message fault)
		{
			if (error is FaultException)
			{
				// no transformation
				return;
			}

			if (error is NotSupportedOperationException not_supported_op)
			{
				var fault_detail = new FaultException<NotSupportedOperationFaultContract>(
					new NotSupportedOperationFaultContract(),
					not_supported_op.GetBaseException().Message);

				fault = Message.CreateMessage(
					version,
					fault_detail.CreateMessageFault(),
					"http://www.nordeno.com/DriverHostService/NotSupportedOperationFaultContract");
				return;
			}

			// Checked before TimeoutException. Its message comes from the unwrapped base
			// exception.
			if (error != null && error.SolelyOperationCanceledException())
			{
				Exception e = TaskHelper.GetBaseException(error);

				var fault_detail = new FaultException<OperationCanceledFaultContract>(
					new OperationCanceledFaultContract(),
					e.GetBaseException().Message);

				fault = Message.CreateMessage(
					version,
					fault_detail.CreateMessageFault(),
					"http://www.nordeno.com/DriverHostService/OperationCanceledFaultContract");
				return;
			}

			if (error is TimeoutException to)
			{
				var fault_detail = new FaultException<DriverHost.TimeoutFaultContract>(
					new DriverHost.TimeoutFaultContract(),
					to.GetBaseException().Message);

				fault = Message.CreateMessage(
					version,
					fault_detail.CreateMessageFault(),
					"http://www.nordeno.com/DriverHostService/TimeoutFaultContract");
				return;
			}

			{
				var fault_detail = new FaultException<DriverFaultContract>(
					new DriverFaultContract(), error.GetBaseException().Message);

				fault = Message.CreateMessage(
					version,
					fault_detail.CreateMessageFault(),
					"http://www.nordeno.com/DriverHostService/DriverFaultContract");
			}
		}
	}
}
