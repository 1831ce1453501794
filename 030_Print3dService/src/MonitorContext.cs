/*
 * Runs a driver's monitor in a separate host process and sends monitor operations to it through a
 * task scheduler that separates exclusive and concurrent work. Loading starts the host, opens a
 * callback host and a channel, and sends a load request, advancing _readiness from Unloaded to
 * Ready. Unloading walks back through whichever of those steps were reached. A host stop, a failed
 * load or a failed vital operation unloads the monitor; the first two and failed vital operations
 * report through MonitorStateChanged, then a delayed reload follows until the restart count is
 * used up. Public operations check readiness only when they run on the scheduler and share one
 * request dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DriverHost;
using Nordeno.CodeMaintenance;
using Nordeno.Threading;
using Zendeno;
using WcfDuplexChannelFactory = System.ServiceModel.DuplexChannelFactory<DriverHost.IServiceContract>;

#pragma warning disable SA1201
#pragma warning disable SA1402

namespace Print3dService
{
  internal sealed class MonitorContext : DriverContextBase, IDisposable, IDriverEventDispatcher
  {
    /// <summary>
    /// Concurrent is zero and means neither flag: the operation runs without the scheduler's
    /// exclusive option and its failures leave the monitor loaded. Vital makes a failure unload the
    /// monitor, with a reload unless the failure was a cancellation.
    /// </summary>
    [Flags]
    private enum RequestType : uint
    {
      Concurrent = 0,
      Exclusive = 1 << 0,
      Vital = 1 << 1,
    }

    /// <summary>
    /// Async queues the unload instead of waiting for it; StoppedUnexpectedly fails pending
    /// requests and reports a failure; CancelRunningTasks ends requests in flight; Failed and
    /// StoppedUnexpectedly each lead to a reload after unloading.
    /// </summary>
    [Flags]
    private enum UnloadMonitorOptions
    {
      Async = 1 << 0,
      StoppedUnexpectedly = 1 << 1,
      CancelRunningTasks = 1 << 2,
      Failed = 1 << 3,
    }

    /// <summary>
    /// The order matters: UnloadMonitorExclusively compares with &gt;= to decide whether an unload
    /// request can still be sent.
    /// </summary>
    private enum Readiness
    {
      Unloaded,
      HostStarted,
      ConnectionEstablished,
      Ready,
    }

    private readonly IDriverCallbackDispatcher _callbackDispatcher;
    private readonly Device _device;
    private readonly Driver _driver;
    private readonly IDriverHostContext _driverHostContext;
    private DriverTaskScheduler _taskScheduler;
    private Readiness _readiness;
    /// <summary>
    /// Set by HandleMonitorFailure and cleared when a load starts; while the monitor is not ready,
    /// ExecuteOperation throws it wrapped in an AggregateException.
    /// </summary>
    private Exception _failureReason;
    /// <summary>
    /// Counts failure-driven restart attempts; only LoadMonitorAsync resets it, so a successful
    /// reload does not.
    /// </summary>
    private int _failureCount;
    private DriverHostProcess _hostProcess;
    private DriverHost.IServiceContract _channel;
    private DriverRequestDispatcher _requestDispatcher;

    public MonitorContext(IQueueContext ownerContext, IDriverCallbackDispatcher callbackDispatcher, Driver driver, IDriverHostContext driverHostContext)
      : base(ownerContext)
    {
      _callbackDispatcher = callbackDispatcher;
      _device = ownerContext.Device;
      _driver = driver;
      _driverHostContext = driverHostContext;
      _taskScheduler = new DriverTaskScheduler(ownerContext.Configuration);
    }

    /// <summary>
    /// Unloads synchronously with running requests cancelled, then disposes the scheduler. Nulling
    /// the scheduler makes later Dispose calls do nothing and makes IsBusy report false.
    /// </summary>
    public void Dispose()
    {
      if (_taskScheduler != null)
      {
        UnloadMonitor(UnloadMonitorOptions.CancelRunningTasks);
        _taskScheduler.Dispose();
        _taskScheduler = null;
      }
    }

    public override bool IsBusy => _taskScheduler?.IsBusy ?? false;

    public event Action<MonitorStatus> MonitorStateChanged;

    /// <summary>
    /// The full exception is kept for GetAsyncFailureReason and ExecuteOperation; only the
    /// innermost exception's type and message go to the log.
    /// </summary>
    private void HandleMonitorFailure(Exception e)
    {
      _failureReason = e;

      // Let's hide WCF faults as inner exceptions in log messages.
      e = e.GetBaseException();
      Log.FatalError("Unrecoverable monitor failure: {0}: {1}", e.GetType().Name, e.Message);

      MonitorStateChanged(MonitorStatus.Failed);
    }

    public Exception GetAsyncFailureReason()
    {
      return _failureReason;
    }

    /// <summary>
    /// Runs as an exclusive scheduler task and returns at once if already Ready. Each stage sets
    /// _readiness as soon as it completes, so an unload after a failure tears down exactly the
    /// parts that exist.
    /// </summary>
    private void LoadMonitorExclusively()
    {
      if (_readiness == Readiness.Ready)
      {
        return;
      }

      try
      {
        Log.Trace("Starting monitor...");

        _failureReason = null;
        var apiVersion = _driver.GetApiVersion();
        _driver.EnsureSupported(_device);

        MonitorStateChanged(MonitorStatus.Normal);

        _hostProcess = new DriverHostProcess(DriverHostRole.MonitorHost, Configuration, (Zendeno.Log)Log, _driverHostContext);
        // If the host process stops on its own, the monitor is unloaded in the background with
        // pending requests failed, a failure reported and a reload scheduled.
        _hostProcess.Stopped += () => UnloadMonitor(UnloadMonitorOptions.Async | UnloadMonitorOptions.StoppedUnexpectedly | UnloadMonitorOptions.CancelRunningTasks);
        _hostProcess.StartAsync(apiVersion, _device.Id, _device.ModelId);
        _readiness = Readiness.HostStarted;

        _requestDispatcher = new DriverRequestDispatcher(OwnerContext, _callbackDispatcher);
        // The callback host's Abort is attached to the process's Stopped event, so it is torn down
        // when the host process goes away.
        _hostProcess.Stopped += DriverHost.Configuration.Service.OpenCallbackHost(_hostProcess.Id, _hostProcess.CallbackPort, _requestDispatcher).Abort;
        var channelFactory = DriverHost.Configuration.Service.CreateChannelFactory(_hostProcess.Id, _hostProcess.Port, _requestDispatcher);
        _channel = channelFactory.CreateChannel();
        _requestDispatcher.ConnectToHost(_channel);
        // Set before the load request, so if loading fails the unload still sends an unload
        // request and closes the channel.
        _readiness = Readiness.ConnectionEstablished;

        Log.Trace("Loading monitor into host...");

        _requestDispatcher.DoRequest(context =>
        {
          context.OperationTimeout = Configuration.DriverLoadTimeout;

          var request = new DriverWrapperContracts.LoadRequest()
          {
            OperationId = context.OperationId,
            MonitorPath = _driver.MonitorDll,
          };

          context.ExecuteOperation(request);
        });

        _readiness = Readiness.Ready;
        Log.Trace("Started monitor.");
      }
      catch (OperationCanceledException)
      {
        // Cancellation unloads without the Failed option, so no failure is reported and no reload
        // follows.
        UnloadMonitor(UnloadMonitorOptions.Async | UnloadMonitorOptions.CancelRunningTasks);
      }
      catch (Exception e)
      {
        // Any other error is recorded and reported first; the unload then carries Failed, so a
        // delayed reload follows.
        HandleMonitorFailure(e);
        UnloadMonitor(UnloadMonitorOptions.Async | UnloadMonitorOptions.CancelRunningTasks | UnloadMonitorOptions.Failed);
      }
    }

    /// <summary>
    /// Example: with MonitorRestartCount of 3, the first three failures each schedule
    /// LoadMonitorExclusively after MonitorRestartInterval as attempts 1, 2 and 3; the fourth only
    /// logs that a manual restart is needed.
    /// </summary>
    private void ReloadMonitorOnFailureAsync()
    {
      var attempt = ++_failureCount;
      var attemptsAllowed = Configuration.MonitorRestartCount;
      var attemptInterval = Configuration.MonitorRestartInterval;
      if (attempt <= attemptsAllowed)
      {
        Log.Warning($"Attempt {attempt} out of {attemptsAllowed} to restart the monitor in {attemptInterval.TotalSeconds} seconds...");
        _taskScheduler.ExecuteTaskAsync(LoadMonitorExclusively, attemptInterval, DriverTaskOptions.Exclusive);
      }
      else
      {
        Log.Warning("Ran out of allowed attempts - manual restart of the monitor is required");
      }
    }

    /// <summary>
    /// Request cancellation happens immediately on the caller's thread, before the unload itself
    /// runs as an exclusive, non-cancelable scheduler task. The lambda reads _readiness only when
    /// it runs, so a queued unload sees the state left by earlier ones.
    /// </summary>
    private void UnloadMonitor(UnloadMonitorOptions options)
    {
      if (options.HasFlag(UnloadMonitorOptions.CancelRunningTasks))
      {
        var dispatcher = _requestDispatcher;
        if (dispatcher != null)
        {
          // An unexpected stop fails pending requests with the forced-abort message; other unloads
          // ask the dispatcher to abort them instead.
          if (options.HasFlag(UnloadMonitorOptions.StoppedUnexpectedly))
          {
            dispatcher.FailAllRequests(Resources.Common.OperationForciblyAborted);
          }
          else
          {
            dispatcher.AbortAllRequestsAsync();
          }
        }
      }

      var action = (Action)(() =>
      {
        // The monitor may have stopped or failed on its own independently of driver operations
        // between the last command and the current moment. This quite likely leaves some operations
        // unfinished and the state of the driver inconcsistent. We don't care about the rest of the
        // driver requests until we try to reload the driver.
        var skipUnloading = _readiness == Readiness.Unloaded;
        // Already being Unloaded means nothing is loaded, for example because an earlier unload
        // ran, so a late stop notification neither reports another failure nor schedules another
        // reload.
        if (!skipUnloading && options.HasFlag(UnloadMonitorOptions.StoppedUnexpectedly))
        {
          HandleMonitorFailure(new InvalidOperationException(Resources.Common.UnexpectedMonitorStop));
        }

        UnloadMonitorExclusively();

        if (!skipUnloading)
        {
          if (options.HasFlag(UnloadMonitorOptions.Failed) || options.HasFlag(UnloadMonitorOptions.StoppedUnexpectedly))
          {
            ReloadMonitorOnFailureAsync();
          }
        }
      });

      var taskOptions = DriverTaskOptions.Exclusive | DriverTaskOptions.NonCancelable;
      // Only the choice between waiting and queueing depends on Async; the task options are the
      // same either way.
      if (options.HasFlag(UnloadMonitorOptions.Async))
      {
        _taskScheduler.ExecuteTaskAsync(action, taskOptions);
      }
      else
      {
        _taskScheduler.ExecuteTask(action, taskOptions);
      }
    }

    /// <summary>
    /// Each teardown step catches and logs its own errors so the later steps still run, and the
    /// finally marks the monitor Unloaded even if a step throws anyway.
    /// </summary>
    private void UnloadMonitorExclusively()
    {
      if (_readiness == Readiness.Unloaded)
      {
        return;
      }

      Log.Trace("Stopping monitor...");

      try
      {
        // A host that started but never connected gets no unload request and is only disposed.
        if (_readiness >= Readiness.ConnectionEstablished)
        {
          try
          {
            _requestDispatcher.DoRequest(context =>
            {
              context.OperationTimeout = Configuration.DriverUnloadTimeout;

              var request = new DriverWrapperContracts.UnloadRequest { OperationId = context.OperationId };
              context.ExecuteOperation(request);
            });
          }
          catch (Exception e)
          {
            e = e.GetBaseException();
            Log.Warning("{0}: {1}", e.GetType().Name, e.Message);
          }
        }

        if (_channel != null)
        {
          try
          {
            Utilities.CloseConnection(_channel);
          }
          catch (Exception e)
          {
            e = e.GetBaseException();
            Log.Warning("{0}: {1}", e.GetType().Name, e.Message);
          }
          finally
          {
            // Cleared even when closing throws, so a later unload does not close the same channel
            // again.
            _channel = null;
          }
        }

        if (_hostProcess != null)
        {
          try
          {
            _hostProcess.Dispose();
          }
          catch (Exception e)
          {
            e = e.GetBaseException();
            Log.Warning("{0}: {1}", e.GetType().Name, e.Message);
          }
          finally
          {
            _hostProcess = null;
          }
        }
      }
      finally
      {
        _readiness = Readiness.Unloaded;
      }

      Log.Trace("Stopped monitor.");
    }

    /// <summary>
    /// Forwards CancellationToken.None, so callers of this overload cannot cancel the operation
    /// themselves.
    /// </summary>
    [Obsolete("operation must be cancelable")]
    private void ExecuteOperation(Action<DriverRequestContext> request, RequestType type)
    {
      ExecuteOperation(request, type, CancellationToken.None);
    }

    /// <summary>
    /// Readiness is checked when the action runs, not when it is submitted. The exception always
    /// reaches the caller; for Vital requests a cancellation also unloads the monitor, and any
    /// other error also reports a failure and leads to a reload.
    /// </summary>
    private void ExecuteOperation(Action<DriverRequestContext> request, RequestType type, CancellationToken cancellationToken)
    {
      Action action = () =>
      {
        if (_readiness != Readiness.Ready)
        {
          if (_failureReason == null)
          {
            throw new LogicErrorException("Monitor is not loaded.");
          }
          else
          {
            // The stored failure is wrapped so the caller sees why the monitor is down rather than
            // a plain not-loaded error.
            throw new AggregateException(_failureReason);
          }
        }

        try
        {
          _requestDispatcher.DoRequest(request, cancellationToken);
        }
        catch (OperationCanceledException)
        {
          if (type.HasFlag(RequestType.Vital))
          {
            UnloadMonitor(UnloadMonitorOptions.Async | UnloadMonitorOptions.CancelRunningTasks);
          }

          throw;
        }
        catch (Exception e)
        {
          if (type.HasFlag(RequestType.Vital))
          {
            HandleMonitorFailure(e);
            UnloadMonitor(UnloadMonitorOptions.Async | UnloadMonitorOptions.CancelRunningTasks | UnloadMonitorOptions.Failed);
          }

          throw;
        }
      };

      _taskScheduler.ExecuteTask(action, type.HasFlag(RequestType.Exclusive) ? DriverTaskOptions.Exclusive : DriverTaskOptions.None);
    }

    // Public API

    public void LoadMonitorAsync()
    {
      // Resets the restart budget, so an explicit load after running out of attempts allows the
      // full number of automatic restarts again.
      _failureCount = 0;
      _taskScheduler.ExecuteTaskAsync(LoadMonitorExclusively, DriverTaskOptions.Exclusive);
    }

    public void NotifyDeviceAdded()
    {
      // The four device notifications share one pattern: they are Vital and Exclusive, so a real
      // failure unloads the monitor, while a driver answering not supported counts as success.
      // Added and attach use the initialization timeout; detach and removal use the
      // deinitialization timeout.
      ExecuteOperation(
        context =>
        {
          context.OperationTimeout = Configuration.DriverInitializationTimeout;

          var request = new DriverWrapperContracts.DeviceAddedRequest { OperationId = context.OperationId };
          try
          {
            context.ExecuteOperation(request);
          }
          catch (DriverWrapperContracts.NotSupportedOperationException)
          {
            // Ignore not-supported error.
          }
        },
        RequestType.Vital | RequestType.Exclusive);
    }

    public void NotifyAttachToDevice()
    {
      ExecuteOperation(
        context =>
        {
          context.OperationTimeout = Configuration.DriverInitializationTimeout;

          var request = new DriverWrapperContracts.AttachToDeviceRequest { OperationId = context.OperationId };
          try
          {
            context.ExecuteOperation(request);
          }
          catch (DriverWrapperContracts.NotSupportedOperationException)
          {
            // Ignore not-supported error.
          }
        },
        RequestType.Vital | RequestType.Exclusive);
    }

    public void NotifyDetachFromDevice()
    {
      ExecuteOperation(
        context =>
        {
          context.OperationTimeout = Configuration.DriverDeinitializationTimeout;

          var request = new DriverWrapperContracts.DetachFromDeviceRequest { OperationId = context.OperationId };
          try
          {
            context.ExecuteOperation(request);
          }
          catch (DriverWrapperContracts.NotSupportedOperationException)
          {
            // Ignore not-supported error.
          }
        },
        RequestType.Vital | RequestType.Exclusive);
    }

    public void NotifyDeviceRemoval()
    {
      ExecuteOperation(
        context =>
        {
          context.OperationTimeout = Configuration.DriverDeinitializationTimeout;

          var request = new DriverWrapperContracts.DeviceRemovalRequest { OperationId = context.OperationId };
          try
          {
            context.ExecuteOperation(request);
          }
          catch (DriverWrapperContracts.NotSupportedOperationException)
          {
            // Ignore not-supported error.
          }
        },
        RequestType.Vital | RequestType.Exclusive);
    }

    /// <summary>
    /// Runs alongside other concurrent operations and can be cancelled through cancellationToken;
    /// progress strings go to progressHandler, and failures reach the caller without unloading the
    /// monitor.
    /// </summary>
    public void ControlResource(
      Action<string> progressHandler,
      CancellationToken cancellationToken,
      string resourceName,
      string action,
      KeyValuePair<string, string>[] actionParameters,
      KeyValuePair<string, string>[] actionItems,
      string outputDirectory,
      out System.Collections.Generic.IEnumerable<PropertyDto> outputProperties)
    {
      DriverWrapperContracts.ControlResourceResponse response = null;
      ProfileControlResource(() =>
      {
        ExecuteOperation(
          context =>
          {
            context.ProgressChanged = progressHandler;

            var request = new DriverWrapperContracts.ControlResourceRequest
            {
              OperationId = context.OperationId,
              ResourceName = resourceName,
              Action = action,
              InputParameters = actionParameters,
              InputItems = actionItems,
              OutputDirectory = outputDirectory,
            };

            response = context.ExecuteOperation<DriverWrapperContracts.ControlResourceResponse>(request);
          },
          RequestType.Concurrent,
          cancellationToken);
      });

      // response is set inside the operation; a null OutputProperties yields a null
      // outputProperties rather than an empty sequence.
      outputProperties = response.OutputProperties?
        .Select(p => new PropertyDto
        {
          Name = p.Name,
          Value = p.Value,
        })
        .ToArray();
    }

    /// <summary>
    /// Only custom events are forwarded; any other request gets NotSupportedOperationException
    /// before anything is queued. The custom request becomes the wrapper's event request, and its
    /// output data is copied back into the response.
    /// </summary>
    public DriverWrapperContracts.NotifyEventResponse NotifyEvent(DriverWrapperContracts.NotifyEventRequest request)
    {
      var customRequest = request as DriverWrapperContracts.NotifyCustomEventRequest;
      if (customRequest == null)
      {
        throw new DriverWrapperContracts.NotSupportedOperationException();
      }

      DriverWrapperContracts.NotifyEventResponse response = null;
      ExecuteOperation(
        operationContext =>
        {
          var innerRequest = new DriverWrapperContracts.CustomEventRequest
          {
            OperationId = operationContext.OperationId,
            EventId = customRequest.EventId,
            InputData = customRequest.InputData,
          };

          var innerResponse = operationContext.ExecuteOperation<DriverWrapperContracts.CustomEventResponse>(innerRequest);

          response = new DriverWrapperContracts.NotifyCustomEventResponse
          {
            OutputData = innerResponse.OutputData,
          };
        },
        RequestType.Concurrent);

      return response;
    }
  }

  #pragma warning restore SA1201
  #pragma warning restore SA1402
}
