/*
 * Starts a driver host either in a new AppDomain of this process or as a child process in a
 * per-session Win32 job, then tracks it until it exits. StartAsync builds an ExecutionContext,
 * picks the host architecture and isolation mode, and creates named ready and stop events derived
 * from the host id. It then launches the host and blocks until the ready event is set or
 * DriverReadyTimeout elapses. Both monitors set the ready event and raise Stopped when the host
 * ends, so a host that dies during startup releases StartAsync early. Dispose sets the stop event
 * and waits for exit, but only after StartAsync has assigned the stop event and monitor.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Reflection;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Threading.Tasks;

using Nordeno;
using Nordeno.Linq;
using Nordeno.Threading;

namespace Print3dService
{
	using Zendeno;

	using DriverHost;
	using DriverWrapperContracts;
	
	/// <summary>Represents a driver host process.</summary>
	internal sealed class DriverHostProcess : IDisposable
	{
		// ------------ Fields ------------

		private int _disposed;
		private readonly DriverHostRole _role;
		private readonly Guid _id;
		private readonly Log _log;
		private readonly IDriverHostContext _context;
		private EventWaitHandle _stopEvent;
		private IHostMonitor _hostMonitor;

		// ------------ Constructors ------------

		/// <summary>Creates a new instance of the <see cref="DriverHostProcess"/> class.</summary>
		public DriverHostProcess(DriverHostRole role, Configuration configuration, Log log, IDriverHostContext context)
		{
			_role    = role;
			_id      = Guid.NewGuid();
			Configuration = configuration;
			_log = log;
			_context = context;
		}

		// ------------ IDisposable interface ------------

		/// <summary>Stops the driver host.</summary>
		/// <exception cref="TimeoutException">Driver host process did not stop within the specified period.</exception>
		public void Dispose()
		{
			// The CompareExchange lets only the first call through, and it sets the flag even when
			// StartAsync never ran, in which case nothing is released.
			if (Interlocked.CompareExchange(ref _disposed, 1, 0) == 0 && _stopEvent != null && _hostMonitor != null)
			{
				Log.Trace("Waiting for {0} termination...", _role);

				// The stop event is disposed on leaving this block even when the timeout exception
				// is thrown. The monitor is disposed only if the host exits within
				// DriverUnloadTimeout.
				using (_stopEvent)
				{
					_stopEvent.Set();

					if (!_hostMonitor.WaitForExit(Configuration.DriverUnloadTimeout))
					{
						throw new TimeoutException(Configuration.FormatUIString(Resources.Common.DriverHostExitTimeout, Configuration.DriverUnloadTimeout));
					}

					_hostMonitor.Dispose();
				}
			}
		}

		// ------------ Event handlers ------------

		/// <summary>The host has terminated.</summary>
		public event Action Stopped;

		// ------------ Properties ------------

		/// <summary>Gets the identifier of the driver host process.</summary>
		public Guid Id { get { return _id; } }

		/// <summary>Gets the local TCP port of the driver host's endpoint.</summary>
		public int Port { get; } = global::DriverHost.Configuration.Service.GetFreePort();

		/// <summary>Gets the local TCP port of the service's endpoint for the driver host's callbacks.</summary>
		public int CallbackPort { get; } = global::DriverHost.Configuration.Service.GetFreePort();

		private Configuration Configuration { get; }

		private Log Log
		{
			get { return _log; }
		}

		// ------------ Private methods ------------

		private static EventWaitHandle CreateManualResetEvent(string name)
		{
			// Under LocalSystem, the named event gets an ACL allowing built-in Administrators
			// Modify and Synchronize. Otherwise it uses default security; if the name already
			// exists, the existing event is opened.
			if (System.Security.Principal.WindowsIdentity.GetCurrent().IsSystem)
			{
				var security = new System.Security.AccessControl.EventWaitHandleSecurity();

				security.AddAccessRule(new System.Security.AccessControl.EventWaitHandleAccessRule(
					new System.Security.Principal.SecurityIdentifier(
						System.Security.Principal.WellKnownSidType.BuiltinAdministratorsSid, null),
						System.Security.AccessControl.EventWaitHandleRights.Modify | System.Security.AccessControl.EventWaitHandleRights.Synchronize,
						System.Security.AccessControl.AccessControlType.Allow));

				bool createdNew;

				return new EventWaitHandle(false, EventResetMode.ManualReset, name, out createdNew, security);
			}

			return new EventWaitHandle(false, EventResetMode.ManualReset, name);
		}

		// ------------ Public methods ------------
		
		public void StartAsync(Version apiVersion, Guid deviceId, Guid deviceModelId)
		{
			// Monitor is true only for the MonitorHost role; the API version travels as its string
			// form.
			ExecutionContext hostContext = new ExecutionContext
			{
				Monitor         = _role == DriverHostRole.MonitorHost,
				HostId          = Id,
				Port            = Port,
				CallbackPort    = CallbackPort,
				LogDestinations = Log.Destinations,
				LogPath         = Log.Path,
				LogMutexName    = Log.MutexName,
				LogFlushToDisk  = Log.FlushToDisk,
				ApiVersion      = apiVersion.ToString(),
				DeviceId        = deviceId,
				DeviceModelId   = deviceModelId,
				CultureName = this.Configuration.CurrentUICulture.Name
			};

			ProcessorArchitecture hostPA;
			DriverIsolationMode isolationMode;

			DetermineExecutionMode(out hostPA, out isolationMode);

			string hostPath = Configuration.GetDriverHostPath(hostPA);
			// Both named events exist before the host is launched, keyed by the same host id that
			// is passed in the context.
			var readyEvent  = CreateManualResetEvent(DriverHost.Configuration.Service.GetReadyEventName(hostContext.HostId));

			_stopEvent = CreateManualResetEvent(DriverHost.Configuration.Service.GetStopEventName(hostContext.HostId));

			if (isolationMode == DriverIsolationMode.InsideAppDomain)
			{
				_hostMonitor = RunHostInsideOwnAppDomain(hostPath, hostContext, readyEvent);
			}
			else
			{
				_hostMonitor = RunHostInsideOwnProcess(hostPath, hostContext, readyEvent);
			}

			Log.Trace("Waiting for {0} readiness...", _role);

			// The monitors also set this event when the host ends, so an early exit ends this wait
			// at once and StartAsync returns normally.
			if (!readyEvent.WaitOne(Configuration.DriverReadyTimeout))
			{
				throw new TimeoutException(Configuration.FormatUIString(Resources.Common.DriverHostResponseTimeout, Configuration.DriverReadyTimeout));
			}

			_hostMonitor.WaitForExit(TimeSpan.Zero);
		}

		private IHostMonitor RunHostInsideOwnAppDomain(string hostPath, ExecutionContext hostContext, EventWaitHandle readyEvent)
		{
			// The domain is named after the role and reuses this domain's setup information.
			var domain = AppDomain.CreateDomain(_role.ToString(), null, AppDomain.CurrentDomain.SetupInformation);

			Log.Trace("Launching \"{0}\" in new application domain {1}#{2}...", hostPath, domain.FriendlyName, domain.Id);

			// ExecuteAssembly runs the host entry point synchronously on the task, and its return
			// value becomes the exit code reported to Stopped.
			Task<int> domainTask = ConfigurationHelper.ExecuteAsync(Configuration, () =>
			{
				try             { return domain.ExecuteAssembly(hostPath, hostContext.ToArguments()); }
				finally { if (Type.GetType("Mono.Runtime") == null) AppDomain.Unload(domain); } // unloading crashes Mono's WCF listeners
			});

			// The continuation runs whether the domain task succeeds or faults. A fault is logged
			// and reported as the HRESULT of its exception.
			Task cleanerTask = domainTask.ContinueWith(t =>
			{
				readyEvent.Set();

				if (t.Exception != null)
				{
					Log.FatalError("{0} failed: {1}: {2}", _role, t.Exception.GetBaseException().GetType().Name, t.Exception.GetBaseException().Message);

					RaiseStopped(Marshal.GetHRForException(t.Exception));
				}
				else
				{
					RaiseStopped(t.Result);
				}
			});

			return new HostInOwnAppDomainMonitor(domainTask, cleanerTask);
		}

		private IHostMonitor RunHostInsideOwnProcess(string hostPath, ExecutionContext hostContext, EventWaitHandle readyEvent)
		{
			// The session stays the current one unless RunUnderInteractiveUser is set while the
			// service is non-interactive. In that case it switches to the active console session.
			uint targetSessionId = Zendeno.Process.CurrentSessionId;
			bool runInInteractive = Environment.UserInteractive;
			if ((_context.RunUnderInteractiveUser) && (!runInInteractive))
			{
				// if configuration asks to run under interactive user but the service is running not within an interactive session,
				// get the session of the currently logged on interactive user.

				// See explanation for NativeMethods.WTSGetActiveConsoleSessionId()

				targetSessionId = NativeMethods.WTSGetActiveConsoleSessionId();

				// WTSGetActiveConsoleSessionId returns 0xFFFFFFFF when no session is attached to
				// the console.
				if (targetSessionId == 0xFFFFFFFF)
				{
					throw new InvalidOperationException(Resources.Common.NoInteractiveSessionAvailable);
				}

				runInInteractive = true;
			}

			// A null credential means the child runs under this process's identity, which is the
			// name the trace line shows.
			NetworkCredential cred = _context.GetCredential();

			Log.Trace("Launching \"{0}\" in a separate process, under {1}, inside{2} session #{3}...",
				hostPath,
				cred != null ? Nordeno.Security.CredentialHelper.GetUserPrincipalName(cred) : System.Security.Principal.WindowsIdentity.GetCurrent().Name,
				runInInteractive ? " interactive" : String.Empty,
				targetSessionId);

			// Jobs are created lazily, one per session id, in the static dictionary, and are never
			// removed here. With KillOnJobClose, closing a job ends every child it holds.
			var job = _sessionJobs.GetOrAdd(targetSessionId, a => new Win32Job(Win32Job.JobLimits.KillOnJobClose)).
				CreateChildProcess(hostPath, hostContext.ToString(), targetSessionId, cred);

			// The ready event is set before Stopped is raised, so StartAsync is released even
			// while a handler runs.
			Action<int> exitedHandler = exitCode =>
			{
				readyEvent.Set();
				RaiseStopped(exitCode);
			};

			return new HostInsideOwnProcessMonitor(job, exitedHandler);
		}

		private void RaiseStopped(int exitCode)
		{
			Log.Trace("{0} has exited with the code {1}.", _role, exitCode);

			// Copying to a local prevents a concurrent unsubscribe between the null check and the
			// call from causing a null invocation.
			var handler = Stopped;

			if (handler != null)
			{
				handler();
			}
		}

		/// <summary>
		/// An MSIL module takes the current process architecture when hosted in-domain, and Amd64
		/// otherwise. In-domain hosting is downgraded to a separate process when the architecture
		/// differs from this process or a credential is configured. Example: an x86 driver under an
		/// Amd64 service with InsideAppDomain gets OutsideAppDomain and the x86 host path.
		/// </summary>
		private void DetermineExecutionMode(out ProcessorArchitecture processorArchitecture, out DriverIsolationMode isolationMode)
		{
			processorArchitecture = Utilities.GetPEImageProcessorArchitecture(_context.ModulePath);
			isolationMode = _context.IsolationMode;

			if (processorArchitecture == ProcessorArchitecture.MSIL)
			{
				if (isolationMode == DriverIsolationMode.InsideAppDomain)
				{
					processorArchitecture = Utilities.GetProcessProcessorArchitecture();
				}
				else
				{
					processorArchitecture = ProcessorArchitecture.Amd64;
				}
			}
			
			if (isolationMode == DriverIsolationMode.InsideAppDomain)
			{
				if (processorArchitecture != Utilities.GetProcessProcessorArchitecture())
				{
					isolationMode = DriverIsolationMode.OutsideAppDomain;
				}
				else if (_context.GetCredential() != null)
				{
					isolationMode = DriverIsolationMode.OutsideAppDomain;
				}
			}
		}

		/// <summary>
		/// Shared by all instances, so hosts started for the same session land in the same job.
		/// </summary>
		[SuppressMessage("Microsoft.Reliability", "CA2000:Dispose objects before losing scope", Justification = "disposed shortly but not immediately")]
		private static readonly ConcurrentDictionary<uint, Win32Job> _sessionJobs = 
			EnumerableEx.CreateConcurrentDictionary<uint, Win32Job>();

		/// <summary>
		/// WaitForExit waits on the executor task only. Dispose passes both tasks to
		/// WaitThenDispose and clears the fields, so a second Dispose does nothing.
		/// </summary>
		private sealed class HostInOwnAppDomainMonitor : IHostMonitor, IDisposable
		{
			private Task _executorTask;
			private Task _cleanerTask;

			public HostInOwnAppDomainMonitor(Task executorTask, Task cleanerTask)
			{
				_executorTask = executorTask;
				_cleanerTask  = cleanerTask;
			}

			public void Dispose()
			{
				if (_executorTask != null)
				{
					_executorTask.WaitThenDispose();
					_executorTask = null;
				}

				if (_cleanerTask != null)
				{
					_cleanerTask.WaitThenDispose();
					_cleanerTask = null;
				}
			}

			public bool WaitForExit(TimeSpan timeout)
			{
				return _executorTask.Wait(timeout);
			}
		}

		/// <summary>
		/// Wraps the process handle as a wait handle. A thread-pool wait with infinite timeout and
		/// executeOnlyOnce fires the handler once with the exit code.
		/// </summary>
		private sealed class HostInsideOwnProcessMonitor : IHostMonitor, IDisposable
		{
			private Zendeno.Process _process;
			private WaitHandle _exitedEvent;
			private RegisteredWaitHandle _exitWaiter;

			public HostInsideOwnProcessMonitor(Zendeno.Process process, Action<int> stoppedHandler)
			{
				_process     = process;
				_exitedEvent = Utilities.GetWaitHandleFromWin32Handle(_process.Handle);

				_exitWaiter = ThreadPool.RegisterWaitForSingleObject(_exitedEvent, (_, __) =>
				{
					stoppedHandler(_process.ExitCode);
				}, null, -1, true);
			}

			public void Dispose()
			{
				if (_exitWaiter != null)
				{
					// Unregister signals this event once any running callback has finished, so the
					// callback never reads ExitCode from a process disposed below.
					using (var exitedEvent = new ManualResetEvent(false))
					{
						_exitWaiter.Unregister(exitedEvent);
						exitedEvent.WaitOne();
					}

					_exitWaiter = null;
				}

				if (_exitedEvent != null)
				{
					_exitedEvent.Dispose();
					_exitedEvent = null;
				}

				if (_process != null)
				{
					_process.Dispose();
					_process = null;
				}
			}

			public bool WaitForExit(TimeSpan timeout)
			{
				// Waits on the process handle itself, independent of the registered callback.
				return _exitedEvent.WaitOne(timeout);
			}
		}

		// ------------ Helper property and method types ------------

		private interface IHostMonitor : IDisposable
		{
			/// <summary>
			/// Returns true if the host ended within the timeout.
			/// </summary>
			bool WaitForExit(TimeSpan timeout);
		}
	}
}
