/*
 * Puts device states that may arrive out of order back into order before publishing them. Each
 * incoming state is checked against the current state and parked in a sorted set. The set is then
 * drained while its first entry follows the current one, and each published state becomes current,
 * is logged and is raised. A gap is waited out until more than 1000 states are pending; then the
 * monitor jumps over it and records a warning and a telemetry event. The upgradeable read lock is
 * held throughout, and changes to the set or current state take the write lock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.ServiceModel;
using Nordeno.BuildProcessor;
using Zendeno.Telemetry;

namespace Print3dService
{
  [SuppressMessage("Microsoft.Design", "CA1001:TypesThatOwnDisposableFieldsShouldBeDisposable", Justification = "Instances are disposed externally")]
  internal sealed class RemoteDeviceMonitor : DeviceMonitor
  {
    private readonly Queue _queue;
    private const int _maximumPendingDeviceStates = 1000;

    /// <summary>
    /// Pending states are kept in the order DeviceStateComparer defines, so First() is the
    /// earliest. A state the comparer finds equal to one already pending is not added again.
    /// </summary>
    private readonly ISet<DeviceState> _deviceStates = new SortedSet<DeviceState>(DeviceStateComparer.Singleton);

    public RemoteDeviceMonitor(Queue queue) : base(((IObjectContext)queue).Log)
    {
      _queue = queue;
      Telemetry = ((IObjectContext)queue).Telemetry;
    }

    private ITelemetryService Telemetry { get; }

    /// <summary>
    /// Clearing the monitor also drops every pending state.
    /// </summary>
    protected override void OnClear()
    {
      base.OnClear();

      _deviceStates.Clear();
    }

    private void AddUnorderedState(DeviceState deviceState)
    {
      _thisLock.EnterUpgradeableReadLock();
      try
      {
        // With no current state, no relation check is made, and the state is queued and then
        // published at once by the loop below.
        if (_currentDeviceState.HasValue)
        {
          // Relations not listed here, such as Following, fall through and the state is queued.
          switch (DeviceStateComparer.GetRelation(_currentDeviceState.Value, deviceState))
          {
            case DeviceStateRelation.Outdated:
              Log.Warning($"Ignored an outdated device state {deviceState} when current is {_currentDeviceState.Value}");
              return;

            case DeviceStateRelation.NewSequence:
              Log.Warning($"Detected a new device state sequence {deviceState} when current is {_currentDeviceState.Value}");

              // Clear runs before the new state is added, so the reset cannot drop it.
              Clear();
              break;
              
            case DeviceStateRelation.Same:
              return;
          }
        }

        _thisLock.EnterWriteLock();
        try
        {
          _deviceStates.Add(deviceState);
        }
        finally
        {
          _thisLock.ExitWriteLock();
        }

        // Publishes states in order until the set is empty or a gap blocks it.
        while (_deviceStates.Any())
        {
          var nextDeviceState = _deviceStates.First();

          // A gap exists when the earliest pending state does not directly follow the current one.
          if (_currentDeviceState.HasValue && DeviceStateComparer.GetRelation(_currentDeviceState.Value, nextDeviceState) != DeviceStateRelation.Following)
          {
            // For example, with 3 states pending behind a gap, the method returns and they wait
            // for a later call. At 1001 pending, it jumps instead.
            if (_deviceStates.Count() <= _maximumPendingDeviceStates)
            {
              return;
            }
            
            Log.Warning($"Jumped from {_currentDeviceState.Value} to {nextDeviceState} due to {_deviceStates.Count()} pending device states");
            if (Telemetry.IsEnabled)
            {
              var properties = new Dictionary<string, string>
              {
                ["QueueId"]                                   = _queue.Id.ToValue(),
                ["QueueName"]                                 = _queue.Name.ToValue(),
                [nameof(DeviceStateDto.Order) + "Before"]     = _currentDeviceState.Value.DeviceStateDto.Order.ToValue(),
                [nameof(DeviceStateDto.Timestamp) + "Before"] = _currentDeviceState.Value.DeviceStateDto.Timestamp.ToValue(),
                [nameof(DeviceStateDto.Status) + "Before"]    = _currentDeviceState.Value.DeviceStateDto.Status.ToValue(),
                [nameof(DeviceStateDto.Order) + "After"]      = nextDeviceState.DeviceStateDto.Order.ToValue(),
                [nameof(DeviceStateDto.Timestamp) + "After"]  = nextDeviceState.DeviceStateDto.Timestamp.ToValue(),
                [nameof(DeviceStateDto.Status) + "After"]     = nextDeviceState.DeviceStateDto.Status.ToValue(),
              };

              var metrics = new Dictionary<string, double>
              {
                ["PendingStates"] = MetricHelper.ToValue(_deviceStates.Count()),
              };

              Telemetry.Tracker.TrackEvent("DeviceStateJump", properties, metrics);
            }

            _thisLock.EnterWriteLock();
            try
            {
              _currentDeviceState = null;
            }
            finally
            {
              _thisLock.ExitWriteLock();
            }
          }

          // After a jump the current state is null, so the next state is published without a
          // relation check.
          LogNextDeviceState(nextDeviceState);

          _thisLock.EnterWriteLock();
          try
          {
            // Setting the new current state and removing it from the pending set happen under one
            // write lock.
            _currentDeviceState = nextDeviceState;
            _deviceStates.Remove(nextDeviceState);
          }
          finally
          {
            _thisLock.ExitWriteLock();
          }

          // Raised once per published state, in the order they are published.
          RaiseDeviceStateChangedAsync(nextDeviceState);
        }
      }
      finally
      {
        _thisLock.ExitUpgradeableReadLock();
      }
    }


    /// <summary>
    /// Wraps a raw DTO in a DeviceState and queues it; callers may pass states in any order.
    /// </summary>
    public void AddUnorderedState(DeviceStateDto rawDeviceState)
    {
      var deviceState = new DeviceState
      {
        DeviceStateDto = rawDeviceState
      };
      AddUnorderedState(deviceState);
    }
  }
}
