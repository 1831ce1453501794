using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.Threading;

using Nordeno.CodeMaintenance;
using Nordeno.Threading;

using Zendeno;

using DriverHost;

using DriverWrapperContracts;

namespace Print3dService
{
	/// <summary>
	/// Provides execution context for driver requests.
	/// </summary>
	/// <seealso cref="Print3dService.DriverRequestDispatcher.DoRequest(System.Action&lt;Print3dService.DriverRequestContext&gt;, System.Threading.CancellationToken, int)" />
	internal sealed class DriverRequestContext: IDisposable
	{
		// ------------ Fields ------------

		private readonly DriverHost.IServiceContract _channel;
		private readonly int _operationId;
		/// <summary>
		/// Host callback threads write this before the completion event is set. The waiting thread
		/// reads it only after that.
		/// </summary>
		private OperationResponse _response;
		private bool _forciblyAborted;

		private Timer _isPausedTimer;
		private readonly ManualResetEvent _completedEvent = new ManualResetEvent(false);
		private readonly object _progressObserverLock = new object();
		/// <summary>
		/// Host callbacks may arrive concurrently, so every call into the observer is made under
		/// _progressObserverLock.
		/// </summary>
		private readonly DriverOperationObserver _progressObserver = new DriverOperationObserver();

		/// <summary>
		/// How long the operation might be running before it's aborted forcibly
		/// <see cref="TimeSpan.MaxValue"/> means infinity.
		/// </summary>
		public TimeSpan OperationTimeout { get; set; } = TimeSpan.MaxValue; //lint !e2699

		// ------------ Constructors ------------

		/// <summary>
		/// Creates a new instance of the <see cref="DriverRequestContext"/> class.
		/// </summary>
		/// <param name="configuration">Service configuration.</param>
		/// <param name="channel">Driver host service channel.</param>
		/// <param name="cancellationToken">
		/// A <see cref="CancellationToken"/> to watch for cancellation requests.
		/// </param>
		/// <param name="operationId">Operation identifier.</param>
		public DriverRequestContext(
			Configuration configuration,
			DriverHost.IServiceContract channel,
			CancellationToken cancellationToken,
			int operationId)
		{
			Configuration = configuration;
			CancellationToken = cancellationToken;
			_channel = channel;
			_operationId = operationId;

			// The property is read on each report, so a handler set later, or cleared by
			// MarkAsForciblyAborted, takes effect.
			_progressObserver.ProgressChanged = report =>
			{
				ProgressChanged?.Invoke(report);
			};

			_progressObserver.Completed = () => _completedEvent.Set();
		}

		// ------------ IDisposable interface ------------

		/// <summary>
		/// Releases resources.
		/// </summary>
		public void Dispose()
		{
			TimerHelper.CompleteCallbacksAndDispose(ref _isPausedTimer);
		}

		// ------------ Properties ------------

		private Configuration Configuration { get; }

		/// <summary>
		/// Gets a <see cref="CancellationToken"/> associated with
		/// the operation.
		/// </summary>
		public CancellationToken CancellationToken { get; }

		// ------------ Private methods ------------

		private void ThrowTimeoutException(TimeSpan timeout)
		{
			throw new TimeoutException(Configuration.FormatUIString(Resources.Common.DriverResponseTimeout, timeout));
		}

		private void CheckResponse(OperationResponse response)
		{
			// Aborted and OperationError become OperationCanceledException if the caller
			// cancelled, otherwise DriverLogicErrorException. Incomplete is accepted like
			// Succeeded, and an unknown status throws.
			switch (response.Status)
			{
				case OperationStatus.Aborted: // the host's status of an operation that ends cancelled
				case OperationStatus.OperationError:
					if (CancellationToken.IsCancellationRequested)
					{
						throw new OperationCanceledException(response.FailureReason, CancellationToken);
					}

					throw new DriverLogicErrorException(response.FailureReason);
				
				case OperationStatus.ServiceError:
					throw new DriverOperationException(response.FailureReason);

				case OperationStatus.NotSupported:
					throw new NotSupportedOperationException(response.FailureReason);

				case OperationStatus.AlreadyProcessed:
					throw new AlreadyProcessedException(response.FailureReason);

				case OperationStatus.TimedOut:
					throw new TimeoutException(response.FailureReason);

				case OperationStatus.Succeeded:
				case OperationStatus.Incomplete:
					return;

				default:
					throw new DriverLogicErrorException("Unexpected operation status: " + response.Status);
			}
		}

		private OperationResponse WaitForResponse()
		{
			// WaitAny rejects timeouts above Int32.MaxValue milliseconds (about 24.8 days), so the
			// MaxValue sentinel becomes an infinite wait.
			var timeout = OperationTimeout != TimeSpan.MaxValue
				? OperationTimeout
				: Timeout.InfiniteTimeSpan;
			
			// Index 0 (completed) falls through. When completion and cancellation are both
			// signaled, WaitAny returns the lower index, so a finished result wins.
			switch (WaitHandle.WaitAny(new[] {_completedEvent, CancellationToken.WaitHandle}, timeout))
			{
				case 1:
					// Cancellation asks the host to abort and then waits for its final response,
					// which CheckResponse turns into OperationCanceledException.
					AbortOperation();
					break;

				case WaitHandle.WaitTimeout:
					AbortTimedOutOperation(OperationTimeout);
					break;
			}

			CheckResponse(_response);

			// A response that succeeded after cancellation was requested still ends in
			// OperationCanceledException.
			CancellationToken.ThrowIfCancellationRequested();
			return _response;
		}
		/// <summary>
		/// Requests asynchronous abortion of the current operation.
		/// </summary>
		public void AbortOperationAsync()
		{
			_channel.AbortOperationAsync(_operationId);
		}

		private void AbortOperation()
		{
			AbortOperationAsync();

			// If the host does not confirm the abort in time, the context is marked forcibly
			// aborted. The dispatcher then keeps it registered and drops its later events.
			if (! _completedEvent.WaitOne(Configuration.DriverOperationAbortTimeout))
			{
				MarkAsForciblyAborted();
				ThrowTimeoutException(Configuration.DriverOperationAbortTimeout);
			}
		}

		private void AbortTimedOutOperation(TimeSpan timeout)
		{
			// If the abort itself times out, the exception reports the abort timeout rather than
			// the operation timeout.
			AbortOperation();

			ThrowTimeoutException(timeout);
		}

		// ------------ Public methods ------------

		/// <summary>
		/// Tells the context that the operation has failed before it could be sent to the host.
		/// </summary>
		/// <param name="response">The response to be returned.</param>
		public void FailOperation(OperationResponse response)
		{
			// Marked first so that host events arriving from now on are dropped. The response
			// bypasses the observer and releases the waiter directly.
			MarkAsForciblyAborted();

			_response = response;
			_completedEvent.Set();
		}

		/// <summary>
		/// Notifies the context that the operation has successfully completed.
		/// </summary>
		/// <param name="orderNo">A number used to order progress notifications.</param>
		/// <param name="response">The response to be returned.</param>
		/// <exception cref="ArgumentException">Invalid operation identifier.</exception>
		public void NotifyOperationCompleted(int orderNo, OperationResponse response)
		{
			// Stored before SetCompleted, which can set the completion event the waiter reacts to.
			_response = response;

			lock (_progressObserverLock)
			{
				_progressObserver.SetCompleted(orderNo);
			}
		}

		/// <summary>
		/// Notifies the context that operation progress has changed.
		/// </summary>
		/// <param name="orderNo">A number used to order progress notifications.</param>
		/// <param name="report">The completion report.</param>
		/// <exception cref="ArgumentException">Invalid operation identifier.</exception>
		public void NotifyOperationProgressChanged(int orderNo, string report)
		{
			lock (_progressObserverLock)
			{
				_progressObserver.ReportProgress(orderNo, report);
			}
		}

		/// <summary>
		/// Handles progress notifications from a driver.
		/// </summary>
		public Action<string> ProgressChanged { get; set; }

		/// <summary>
		/// Identifier of the current operation.
		/// </summary>
		public int OperationId { get { return _operationId; } }
		
		/// <summary>
		/// Returns a list of processors available on the driver.
		/// </summary>
		/// <returns>List of processors.</returns>
		public IEnumerable<ProcessorInformation> Processors
		{
			get { return _channel.GetProcessors(); }
		}

		/// <summary>
		/// Requests that the specified operation be performed.
		/// </summary>
		/// <param name="request">The operation request.</param>
		public void ExecuteOperation(OperationRequest request)
		{
			ExecuteOperation<OperationResponse>(request);
		}

		/// <summary>
		/// Requests that the specified operation be performed.
		/// </summary>
		/// <param name="request">The operation request.</param>
		/// <returns>Operation response.</returns>
		public TResponse ExecuteOperation<TResponse>(OperationRequest request) where TResponse : OperationResponse
		{
			_channel.ExecuteOperationAsync(request);

			return (TResponse)WaitForResponse();
		}
		
		/// <summary>Returns <see langword="true"/> if the operation has been forcibly aborted.</summary>
		public bool ForciblyAborted { get { return _forciblyAborted; } }

		private void MarkAsForciblyAborted()
		{
			_forciblyAborted = true;
			// After a forced abort, no further progress or state reports reach the caller.
			ProgressChanged = null;
			PrintDetailsStateChanged = null;
		}

		/// <summary>
		/// Handles print details state change notifications from a driver.
		/// </summary>
		public event Action<PrintDetailsState> PrintDetailsStateChanged;

		/// <summary>
		/// Signals when the operation is to be paused.
		/// Note this value is polled at random time.
		/// Polling happens regardless of whether the operation supports
		/// pausing.
		/// </summary>
		public Func<bool> IsPausedCallback
		{
			set
			{
				// Polled at once and then every 500 ms on thread-pool threads. The null start
				// reads as not paused, so an initial false sends nothing and an initial true sends
				// one pause. After that, each change sends exactly one pause or resume.
				bool? wasPaused = null;
				_isPausedTimer = new Timer(_ =>
				{
					bool isPaused = value();
					if (wasPaused.GetValueOrDefault() != isPaused)
					{
						if (isPaused)
						{
							_channel.PauseOperationAsync(_operationId);
						}
						else
						{
							_channel.ResumeOperationAsync(_operationId);
						}

						wasPaused = isPaused;
					}
				}, null, TimeSpan.Zero, TimeSpan.FromMilliseconds(500));
			}
		}
		
		/// <summary>Notifies the driver that the print details block has changed state.</summary>
		public void NotifyPrintDetailsStateChanged(PrintDetailsState state)
		{
			PrintDetailsStateChanged?.Invoke(state);
		}
	}
}
