/*
 * Keeps the set of attached function, device-monitor and extension drivers for one queue as a
 * single State object, and replaces that object as a whole whenever drivers are started, stopped
 * or changed. CreateStoppedState builds a new state from the current one plus a
 * CreationInformation request. StartMonitor, StopMonitor and UpdateDrivers then create,
 * initialize, detach or reuse the driver and monitor contexts of that state. Driver work that
 * needs the state runs through ExecuteOperationCore on a DriverTaskScheduler, with flags that
 * decide exclusivity and which preconditions apply. Host callbacks arrive through
 * DriverCallbackDispatcher: events go to DispatchEvent, and delegated requests go to
 * DelegatedOperationDispatcher, which uses ExecuteOperation to find the next suitable driver after
 * the requester. The TRACE symbol keeps the Trace.TraceWarning call in DispatchEventCore compiled
 * in.
 */
#define TRACE

using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Diagnostics.Contracts;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.ServiceModel;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DriverHost;
using DriverWrapperContracts;
using Nordeno.BuildProcessor;
using Nordeno.CodeMaintenance;
using Nordeno.Linq;
using Nordeno.Threading;
using Zendeno;
using Print3d.Reporting;
using static Nordeno.Globalization.Localization;

namespace Print3dService
{
    /// <summary>
    ///     Manages the driver, the monitor, and the drivers for filter and function purposes.
    /// </summary>
    /// <remarks>
    ///     The operations are queued to be performed in a separate thread. This avoids contention over drivers/monitor
    ///     instances/configurations/etc if multiple instances are to be used.
    /// </remarks>
    internal sealed class DriverManager : IDriverOperationExecutor
    {
        /// <summary>
        /// Owning queue context; supplies configuration, log, device, extensions, queue id and file
        /// server, and UpdateDrivers casts it to Queue to pause and resume printing.
        /// </summary>
        private readonly IQueueContext _ownerContext;
        /// <summary>
        /// Current state; StartMonitor, StopMonitor and UpdateDrivers replace the reference rather
        /// than editing the old object, and readers such as GetAsyncState copy it into a local
        /// first so they work on one consistent snapshot.
        /// </summary>
        private State _state;
        /// <summary>
        /// Runs the wrapped actions built by ExecuteOperationCore; exclusive operations are
        /// submitted with Exclusive and CancelConcurrent flags.
        /// </summary>
        private readonly DriverTaskScheduler _taskScheduler;

        public DriverManager(IQueueContext ownerContext, CreationInformation creationInformation)
        {
            _ownerContext = ownerContext;
            // The first state is derived from the shared empty state, so it holds only the
            // requested drivers plus auto-added extensions and is not running; validation failures
            // throw out of the constructor, whereas driver conflicts only set ErrorMessage.
            _state = CreateStoppedState(ownerContext, State.StoppedAndEmpty, creationInformation, ownerContext.Device);
            _taskScheduler = new DriverTaskScheduler(ownerContext.Configuration);
        }

        private Configuration Configuration => _ownerContext.Configuration;
        private LogBase Log => _ownerContext.Log;
        private Device Device => _ownerContext.Device;

        /// <summary>
        ///     Checks whether the given exception is to be ignored during processing of driver events.
        /// </summary>
        /// <param name="e">The exception to examine.</param>
        /// <returns>
        ///     <see langword="true" /> if the specified exception is not fatal and should be ignored. <see langword="false" />
        ///     otherwise.
        /// </returns>
        public static bool IsNonFatalException(Exception e)
        {
            // We are interested in only *some* of the non-fatal exceptions.
            return e is AggregateException || // thrown by Task.Wait()
                   e is ApplicationException || // example of a possible exception thrown by driver code
                   e is CommunicationException || // thrown by driver code communicating with another party (e.g. network drive)
                   e is InvalidOperationException || // commonly thrown by driver code
                   e is IOException || // thrown by driver code communicating with another party (e.g. using a file)
                   e is NotSupportedException || // thrown by the driver code, or the wrapper code
                   e is OperationCanceledException || // thrown by Task.Wait()
                   e is TimeoutException || // thrown by the driver code, or the unsuccessful WaitOne() calls
                   e is UnauthorizedAccessException; // thrown by driver code communicating with another party (e.g. network drive)
        }

        /// <summary>
        /// Builds a non-running state in fixed steps: validate the request, start from the current
        /// drivers, apply removals, replace same-class drivers with added ones, keep supported
        /// classes, create a DriverState per driver, append extensions, record conflicts, sort by
        /// load order, then pick the monitor. No contexts are created here. Example: current
        /// [A(Function), M(DeviceMonitor)] with AddDrivers [B(Function)] gives [M, B] plus any
        /// extensions.
        /// </summary>
        private static State CreateStoppedState(IQueueContext ownerContext, State currentState, 
            CreationInformation creationInformation, Device device)
        {
            // Basic input validation.
            if ((creationInformation.AddDrivers != null) && (creationInformation.RemoveDrivers != null) &&
                creationInformation.AddDrivers.Any(d => creationInformation.RemoveDrivers.Contains(d)))
            {
                // Removal is applied before addition further down, so a driver listed in both
                // would simply end up attached; the contradictory request is rejected instead.
                throw new LogicErrorException("Cannot add and remove the same driver.");
            }
            if (creationInformation.AddDrivers != null && (
                creationInformation.AddDrivers.Distinct().Count() != creationInformation.AddDrivers.Count()))
            {
                // Duplicates are detected with Distinct, so they are counted by the Driver type's
                // equality; for example, [A, A] has a distinct count of 1 against a count of 2.
                throw new LogicErrorException("A duplicate add driver entry found.");
            }
            if (creationInformation.RemoveDrivers != null && (
                creationInformation.RemoveDrivers.Distinct().Count() != creationInformation.RemoveDrivers.Count()))
            {
                throw new LogicErrorException("A duplicate remove driver entry found.");
            }
            if (creationInformation.AddDriverProperties != null)
            {
                if (creationInformation.AddDrivers == null)
                {
                    // Properties can only be matched to added drivers, so supplying them without
                    // AddDrivers is rejected.
                    throw new LogicErrorException("Unexpected driver properties.");
                }
                if (creationInformation.AddDrivers.Count() != creationInformation.AddDriverProperties.Count())
                {
                    // Properties are matched to drivers by position (see the IndexOf lookup
                    // below), which requires both lists to have equal length.
                    throw new LogicErrorException("A mismatched number of drivers and their properties.");
                }
            }

            // Get all drivers currently in use.
            var drivers = currentState.Drivers.Select(s => s.Driver).ToImmutableArray();

            // Process driver removal list.
            if (creationInformation.RemoveDrivers != null)
            {
                // Except also removes duplicates from the current list, so the result is a set of
                // the remaining drivers.
                drivers = drivers.Except(creationInformation.RemoveDrivers).ToImmutableArray();
            }

            // Process driver addition list.
            if (creationInformation.AddDrivers != null)
            {
                // When an added driver has the same class as an already attached driver, the attached one is
                // replaced, so that two drivers of the same type are not registered in the new state.
                var removeAttachedDuplicates = drivers.Except(creationInformation.AddDrivers)
                                                      .Where(d => creationInformation.AddDrivers
                                                                                     .Any(d2 => d.ClassId == d2.ClassId))
                                                      .ToImmutableArray();
                // Attached drivers that share a ClassId with an added driver are dropped; an
                // attached driver that is itself in AddDrivers is excluded from that removal, so
                // re-adding it keeps it.
                drivers = drivers.Except(removeAttachedDuplicates).ToImmutableArray();

                // If an added driver was already attached it now appears twice; the Distinct call
                // below collapses the pair.
                drivers = drivers.Concat(creationInformation.AddDrivers).ToImmutableArray();
            }

            // Keep only the function and device monitor drivers.
            drivers = drivers.Distinct().Where(d => SupportsDriver(d)).ToImmutableArray();

            // Create driver state for every enabled driver.
            var driverStates = new List<DriverState>();
            // Only supported Function and DeviceMonitor drivers reach this loop; extensions are
            // handled separately below.
            foreach (var driver in drivers)
            {
                // Any exception from this check aborts building the state, so no partial state is
                // returned.
                driver.EnsureSupported(device);

                // Stays null for drivers carried over from the current state or when no properties
                // were supplied; the driver's PropertyChanged callback can fill it later.
                IEnumerable<PropertyPO> properties = null;
                if (creationInformation.AddDriverProperties != null)
                {
                    // IndexOf returns -1 for a driver that came from the current state rather than
                    // from AddDrivers, which yields null properties.
                    var index = creationInformation.AddDrivers.ToList().IndexOf(driver);
                    properties = index >= 0 ? creationInformation.AddDriverProperties[index] : null;
                }

                // The capability flags set below change this object for the DriverState being
                // built.
                var capabilities = driver.GetCapabilitiesFor(device);

                // The monitor is optional, so that it may be omitted when the queue is not yet configured.
                if (!creationInformation.IsMonitorEnabled)
                {
                    if (driver.ClassId == KnownDriverClass.DeviceMonitor)
                    {
                        // With the monitor disabled, a dedicated device-monitor driver cannot be
                        // attached at all, unlike a function driver, which only loses
                        // capabilities.
                        throw new InvalidOperationException(
                            $"The {driver} cannot be attached to this queue.");
                    }
                    // Clearing CanMonitor means no MonitorContext will be created and the driver
                    // cannot be chosen as Monitor. CanDrive is left as is, so a DriverContext is
                    // still created.
                    capabilities.CanGetPrintDetails = false;
                    capabilities.CanMonitor = false;
                    capabilities.CanPrint = false;
                    capabilities.CanUpload = false;
                }

                // Contexts stay null here; CreateDriverAndMonitorContexts sets them when the state
                // is started or the driver is attached.
                driverStates.Add(new DriverState
                {
                    Capabilities = capabilities,
                    Driver = driver,
                    Properties = properties,
                });
            }

            // Process extensions. Auto-add the extension drivers enabled for all drivers.
            var extensionDrivers = ownerContext.GetExtensions().Where(
                                                    e => drivers.All(d => e.IsEnabledFor(d)));
            // The extension query keeps an extension only if IsEnabledFor holds for every driver
            // in the list; because All is true on an empty sequence, a state without drivers
            // receives every extension. The query is evaluated lazily in the foreach.
            if (creationInformation.RemoveDrivers != null)
            {
                extensionDrivers = extensionDrivers.Except(creationInformation.RemoveDrivers);
            }
            // Extension states get their capabilities unmodified, even when the monitor is
            // disabled, and they carry no properties.
            foreach (var extensionDriver in extensionDrivers)
            {
                driverStates.Add(new DriverState
                {
                    Capabilities = extensionDriver.GetCapabilitiesFor(device),
                    Driver = extensionDriver,
                });
            }

            // Check for drivers that cannot be used together.
            string errorMessage = null;
            // Conflicts do not throw; they become ErrorMessage, which ExecuteOperationCore uses to
            // refuse every operation that lacks the StateSwitch flag.
            var conflictingDrivers = GetConflictingDrivers(driverStates.Select(s => s.Driver));
            if (conflictingDrivers.Any())
            {
                // Each conflicting driver is listed once as name and version, for example "X 1.0,
                // Y 2.0".
                errorMessage = string.Format(LOCALIZE("These extensions cannot be used together for the same machine: {0}"),
                    String.Join(", ", conflictingDrivers.Select(d => $"{d.Name} {d.Version}")));
            }

            // Sort state list by load order.
            driverStates.Sort(new LambdaComparer<DriverState>((a, b) => Driver.LoadOrderComparer.Compare(a.Driver, b.Driver)));

            // Counted after sorting; at most one non-function driver may be able to monitor.
            if (driverStates.Count(s => s.Capabilities.CanMonitor && !s.Driver.IsFunction) > 1)
            {
                throw new LogicErrorException("Unexpected multiple device monitors.");
            }
            // The active monitor is a non-function driver with CanMonitor.
            var monitor = driverStates.FirstOrDefault(s => s.Capabilities.CanMonitor && !s.Driver.IsFunction)?.Driver;
            // With no dedicated monitor, the first CanMonitor driver in load order (a function
            // driver) becomes the Monitor; for example, [F1 CanMonitor, F2 CanMonitor] selects F1.
            // Monitor stays null when no driver can monitor.
            if (monitor == null)
            {
                // Find inactive monitor
                monitor = driverStates.FirstOrDefault(s => s.Capabilities.CanMonitor)?.Driver;
            }

            // Returns pairs of drivers that can't be used at the same time for the same machine.
            IEnumerable<Driver> GetConflictingDrivers(IEnumerable<Driver> driver)
            {
                // Collects every driver involved in a conflict; the same driver may be added
                // several times and is de-duplicated at the end.
                var conflicts = new List<Driver>();

                // Only drivers of the same ClassId can conflict with each other.
                var driversByClassId = driver.GroupBy(d => d.ClassId);
                foreach (var id in driversByClassId)
                {
                    // The group is materialized so it can be indexed for the pairwise comparison.
                    var driversOfSametype = id.ToImmutableArray();
                    // a conflict can only occur if there are more than one driver for a driver class
                    if (driversOfSametype.Length == 1) continue;

                    for (var i = 0; i < driversOfSametype.Length; i++)
                    {
                        var driver1 = driversOfSametype[i];
                        var interfaceIds = driver1.ClassInterfaceIds;

                        // if there are no interface ids, all drivers of the same type will be conflicting
                        if (!interfaceIds.Any())
                        {
                            // A driver without interface ids conflicts with all drivers of its
                            // class; for example, class X with D1{} and D2{a} reports both D1 and
                            // D2.
                            conflicts.AddRange(driversOfSametype);
                            continue;
                        }

                        // Starting at i + 1 compares each unordered pair once.
                        for (var j = i + 1; j < driversOfSametype.Length; j++)
                        {
                            var driver2 = driversOfSametype[j];
                            // When driver2 has no ids, this pair is skipped here, but the outer
                            // loop reaches driver2 later and then marks the whole class as
                            // conflicting.
                            var interfaceIds2 = driver2.ClassInterfaceIds;
                            // if both drivers have interface ids, we need to compare them with each other.
                            if (!interfaceIds2.Any()) continue;

                            // if drivers have at least one shared interface id, they are conflicting
                            if (interfaceIds.Intersect(interfaceIds2).Any())
                            {
                                // Example: D1{a,b} and D2{b,c} share b, so both are added; D1{a}
                                // and D3{c} share nothing and do not conflict.
                                conflicts.Add(driver1);
                                conflicts.Add(driver2);
                            }
                        }
                    }
                }

                // Distinct makes each conflicting driver appear once in the error message.
                return conflicts.Distinct().ToImmutableList();
            }

            // Create state object.
            return new State
            {
                IsRunning = false,
                Drivers = driverStates.ToImmutableArray(),
                Monitor = monitor,
                ErrorMessage = errorMessage,
            };
        }

        /// <summary>
        ///     Starts the drivers and monitors.
        /// </summary>
        /// <remarks>
        ///     This method initializes drivers and monitors after an instance of this class is created.
        /// </remarks>
        public void StartMonitor(Queue.StartReason reason)
        {
            // Exclusive because _state is replaced. DriverMayAbsent allows starting with no
            // drivers, DriverMayBeStopped is needed because the state is not yet running, and
            // StateSwitch lets a state with a conflict ErrorMessage still start. The Async bit is
            // not set, so the caller blocks until the start finishes.
            const ExecutionOptions options =
                ExecutionOptions.Exclusive
                | ExecutionOptions.DriverMayAbsent
                | ExecutionOptions.DriverMayBeStopped
                | ExecutionOptions.StateSwitch;
            ExecuteOperationCore(ct =>
            {
                // On first start a running copy is built; on a later call only the monitors are
                // reloaded.
                if (!_state.IsRunning)
                {
                    // The copy shares the same DriverState objects, so the contexts created below
                    // are attached to objects that both states reference.
                    var newState = new State
                    {
                        IsRunning = true,
                        Drivers = _state.Drivers,
                        Monitor = _state.Monitor,
                        ErrorMessage = _state.ErrorMessage,
                    };
                    try
                    {
                        // For each driver, contexts are created; only for a newly created queue is
                        // NotifyDeviceAdded sent. Other start reasons send no initialization
                        // notification here.
                        newState.Drivers.ParallelForLongRunning((driverState, innerCT) =>
                        {
                            // This may create the shared DeviceMonitor on newState; only the
                            // driver equal to newState.Monitor does so, so one instance is
                            // created.
                            CreateDriverAndMonitorContexts(newState, driverState);
                            if (reason == Queue.StartReason.Created)
                            {
                                InitializeDriverAndMonitor(driverState, Queue.StartReason.Created);
                            }
                        }, ct);
                    }
                    finally
                    {
                        // The new state is installed even if a driver failed, so the contexts
                        // already created are owned by _state and disposed when StopMonitor later
                        // disposes it; the exception still propagates to the caller.
                        _state = newState;
                        DriverStateChanged();
                    }
                }
                else
                {
                    foreach (var driverState in _state.Drivers)
                    {
                        // Drivers without a monitor context are skipped by the null-conditional
                        // call.
                        driverState.MonitorContext?.LoadMonitorAsync();
                    }
                }
            }, CancellationToken.None, options);
        }

        /// <summary>
        /// Wires the active monitor: it lazily creates the state's LocalDeviceMonitor, maps monitor
        /// status to failure or clear on it, and feeds the host's device-state updates into it in
        /// order.
        /// </summary>
        private void TrackMonitor(State state, DriverState driver,
                                  DriverCallbackDispatcher monitorCallbackDispatcher)
        {
            // Create the state object when it is started for the first time.
            if (state.DeviceMonitor == null)
            {
                // Created at most once per State; UpdateDrivers carries this instance over to the
                // next state when the Monitor driver is unchanged.
                state.DeviceMonitor = new LocalDeviceMonitor(_ownerContext);
                // Bubble up device state updates to output
                state.DeviceMonitor.DeviceStateChanged += d => DeviceStateChanged(d);
            }

            // Captured in a local so the handlers keep using this instance even if
            // state.DeviceMonitor is later reassigned.
            var deviceMonitor = state.DeviceMonitor;

            driver.MonitorContext.MonitorStateChanged += monitorStatus =>
            {
                if (monitorStatus == MonitorStatus.Failed)
                {
                    // The failure reason is read from the monitor context when the Failed status
                    // arrives.
                    deviceMonitor.SetFailureState(driver.MonitorContext.GetAsyncFailureReason());
                }
                else if (monitorStatus == MonitorStatus.Normal)
                {
                    deviceMonitor.Clear();
                }
                else
                {
                    // Any status other than Failed or Normal throws inside the handler, on
                    // whichever thread raised the event.
                    throw new LogicErrorException("Unexpected monitor status: " + monitorStatus);
                }

                // Also bubble up monitor events to outer service.
                MonitorStateChanged();
            };
            // Device-state updates from the host are passed directly to AddOrderedState, which
            // receives the order and timestamp carried by each update.
            monitorCallbackDispatcher.DeviceStateChanged += deviceMonitor.AddOrderedState;
        }

        /// <summary>
        /// Wires a monitor-capable driver that is not the selected Monitor: its status changes
        /// still raise MonitorStateChanged, but its device states only produce a trace line.
        /// </summary>
        private void TrackInactiveMonitor(State state, DriverState driver, 
            DriverCallbackDispatcher monitorCallbackDispatcher)
        {
            driver.MonitorContext.MonitorStateChanged += a =>
            {
                // Also bubble up monitor events to outer service.
                MonitorStateChanged();
            };

            monitorCallbackDispatcher.DeviceStateChanged += deviceState =>
            {
                // The XML report is parsed here only to build the trace text.
                var report = new DeviceStateReport(deviceState.XmlReport);
                Log.Trace($"Inactive monitor reported new device status \"{report.DeviceStatus}\" (#{deviceState.Order} at {deviceState.Timestamp}): {report.DeviceStatusDescription}");
            };
        }

        /// <summary>
        ///     Attempts to stop the monitor in a gracious manner.
        /// </summary>
        /// <param name="reason">The reason of stopping.</param>
        public void StopMonitor(Queue.StopReason reason)
        {
            // Same flags as StartMonitor, so stopping is allowed with no drivers, with a stopped
            // state, or with a conflict error.
            const ExecutionOptions options =
                ExecutionOptions.Exclusive
                | ExecutionOptions.DriverMayAbsent
                | ExecutionOptions.DriverMayBeStopped
                | ExecutionOptions.StateSwitch;
            ExecuteOperationCore(ct =>
            {
                // A second stop call does nothing.
                if (!_state.IsRunning)
                {
                    // Already stopped. Nothing to do.
                    return;
                }

                // AsStopped copies carry no contexts or manifests, and DeviceMonitor and
                // Processors are not copied, so the stopped state owns nothing that needs
                // disposal.
                var newState = new State
                {
                    IsRunning = false,
                    Drivers = _state.Drivers.Select(d => d.AsStopped()).ToImmutableArray(),
                    Monitor = _state.Monitor,
                    ErrorMessage = _state.ErrorMessage,
                };
                // Disposing the old state at the end of the block disposes every driver's contexts
                // and manifest and the device monitor, after any removal notifications below.
                using (var oldState = _state)
                {
                    // Immediately update the state for calls competing with us - this way we avoid querying dead
                    // devices that would fail. The state snapshots may still fail temporarily, but they are never
                    // obsolete after they are loaded up.
                    _state = newState;
                    // Raised after the swap, so subscribers that query state already see the
                    // stopped snapshot.
                    DriverStateChanged();

                    // Stop running drivers in parallel.
                    if (reason == Queue.StopReason.Deletion)
                    {
                        // Only deletion sends NotifyDeviceRemoval; for any other reason the
                        // contexts are disposed without a notification.
                        oldState.Drivers.ParallelForLongRunning((driverState, innerCT) =>
                        {
                            DeinitializeDriverAndMonitor(driverState, Queue.StopReason.Deletion);
                        }, ct);
                    }
                }
            }, CancellationToken.None, options);
        }

        /// <summary>
        /// Returns either the freshly built state for the driver or the old one with its live
        /// contexts. The old one is reused only when the driver was present before, its CanMonitor
        /// flag is unchanged, and its role as the selected Monitor is unchanged. Example: F kept
        /// and still the Monitor gives the old state; F losing the Monitor role to a new M gives
        /// the new state.
        /// </summary>
        private static DriverState GetNewOrReuseExistingDriverState(State newState, State oldState,
                                                                    Driver driver)
        {
            // Get the new driver state to return if we don't need to reuse an existing one.
            var found = newState.Drivers.First(d => d.Driver == driver);

            // Try to gather an existing state for 'driver'.
            var existingDriver = oldState.Drivers.FirstOrDefault(d => d.Driver == driver);
            // A driver that was not attached before gets the new state with no contexts, so
            // UpdateDrivers will attach it.
            if (existingDriver == null) return found;

            // Check if 'existingDriver' should be reused. We need to do this check not only for monitor but
            // for all drivers, because different driver classes can be based on the same Driver instance.
            if (found.Capabilities.CanMonitor != existingDriver.Capabilities.CanMonitor) return found;
            // Monitor status switched? We need to re-add driver in particular.
            if ((newState.Monitor == driver) != (oldState.Monitor == driver)) return found;

            // Reuse the old driver context so that it is not recreated.
            return existingDriver;
        }

        /// <summary>
        /// Diffs the running state against one rebuilt from the request. Unchanged DriverStates are
        /// reused, removed ones are detached and disposed, and new ones get contexts and a Restored
        /// initialization. The function is paused while it is being swapped. Returns false when
        /// nothing changes; with checkOnly it returns whether something would change and has no
        /// side effects.
        /// </summary>
        private bool UpdateDrivers(CreationInformation newCreationInformation,
                                  CancellationToken cancellationToken, bool checkOnly = false)
        {
            var oldState = _state;
            if (!oldState.IsRunning)
            {
                // Driver changes are applied only to a running state; a stopped manager is instead
                // rebuilt by StartMonitor from its current drivers.
                throw new InvalidOperationException("Cannot update a stopped driver.");
            }

            // The new state starts from the old state's drivers, so requests are incremental.
            var newState = CreateStoppedState(_ownerContext, oldState ,newCreationInformation, Device);
            // Select drivers that don't require re-instantiation:
            //    1. if the corresponding driver instance has not changed, or
            //    2. if the driver does not alter its outcome from any other change.
            newState.Drivers = newState.Drivers
                                       .Select(d => GetNewOrReuseExistingDriverState(newState, oldState, d.Driver))
                                       .ToImmutableArray();

            // If the state has no effect, abort.
            if (oldState.Drivers.IsSameSet(newState.Drivers))
            {
                if (!checkOnly)
                {
                    Log.Info("No changes to the driver setup");
                }
                // Returning before any side effect leaves the running state untouched.
                return false;
            }

            // No more abort after this point. Changed state shall always be reported.
            if (checkOnly)
            {
                // Nothing has been changed yet, so a check-only call reports the pending change
                // without applying it.
                return true;
            }

            if (newCreationInformation.AddDrivers != null)
            {
                // Give warnings about drivers that are not being added for some reason.
                foreach (var driver in newCreationInformation.AddDrivers
                                                            .Except(newState.Drivers.Select(s => s.Driver)))
                {
                    // Requested drivers can be missing from the new state, for example when their
                    // class is neither Function nor DeviceMonitor and SupportsDriver filters them
                    // out.
                    Log.Warning($"Cannot assign the {(driver.Enabled ? "enabled" : "disabled")} {driver} " +
                                $"having class {driver.ClassId}");
                }
            }

            // Check if we are swapping the functional driver. In that case pause the function,
            //   so that the device is not printed to until the new driver is up.
            var oldFunction = oldState.Drivers.FirstOrDefault(d => d.Driver.IsFunction);
            // DriverState objects are compared, and a reused function state is the same object, so
            // the pause below happens only when the function state is replaced, added or removed.
            var newFunction = newState.Drivers.FirstOrDefault(d => d.Driver.IsFunction);
            // Requires the owner context to be a Queue; the cast throws otherwise.
            if (oldFunction != newFunction)
            {
                ((Queue)_ownerContext).Pause();
            }

            // Marked running before any context exists, because the reused states already hold
            // live contexts.
            newState.IsRunning = true;

            // Copy monitor instances over.
            var useOldMonitor = false;
            // The retained monitor's handlers captured the old DeviceMonitor instance, so keeping
            // that same instance keeps them feeding the new state.
            if (newState.Monitor == oldState.Monitor)
            {
                // Keep the original DeviceMonitor instance despite we are potentially sharing it among
                // multiple driver sets.
                newState.DeviceMonitor = oldState.DeviceMonitor;
                // Prevents the shared DeviceMonitor from being disposed below.
                useOldMonitor = true;
            }

            // Detach drivers that will no longer be used.
            oldState.Drivers.Where(driverState => !newState.Drivers.Contains(driverState))
                    .ParallelForLongRunning((driverState, ct) =>
            {
                Log.Trace($"Detaching {driverState.Driver}...");
                // Each removed state receives NotifyDetachFromDevice and then has its contexts and
                // manifest disposed.
                using (driverState)
                {
                    DeinitializeDriverAndMonitor(driverState, Queue.StopReason.Shutdown);
                }
                Log.Info($"Detached {driverState.Driver}");
            }, cancellationToken);
            if (!useOldMonitor) // keep it running if not to be replaced
            {
                // Disposed only when the new state does not reuse it.
                oldState.DeviceMonitor?.Dispose();
            }

            // Setup drivers that are to be initialized.
            var newDriverStates = newState.Drivers.Where(s => !oldState.Drivers.Contains(s))
                                                 .ToImmutableArray();
            // Reset the filter driver manifests of the retained filter drivers.
            newState.Drivers = newState.Drivers.Select(s => (!newDriverStates.Contains(s) &&
                                                             s.Driver.IsFilter)
                                                     ? s.WithoutFilterDriverManifest()
                                                     : s)
                                       .ToImmutableList();
            // Retained filter drivers were given copies without a cached manifest just above,
            // because GetFilterDriverManifest builds a manifest from the driver that follows the
            // filter and that neighbour may have changed. Only states absent from the old state
            // are attached below.
            try
            {
                // Each new driver gets its contexts and then NotifyAttachToDevice, because its
                // device already exists.
                newDriverStates.ParallelForLongRunning((driverState, ct) =>
                {
                    Log.Trace($"Attaching {driverState.Driver}...");
                    CreateDriverAndMonitorContexts(newState, driverState);
                    InitializeDriverAndMonitor(driverState, Queue.StartReason.Restored);
                    Log.Info($"Attached {driverState.Driver}");
                }, cancellationToken);
            }
            finally
            {
                // Installed even when an attach fails, so the contexts already created are owned
                // by _state; the exception still propagates.
                _state = newState;
                DriverStateChanged();
            }

            // The function is resumed only if one is present now; after a function driver is
            // removed, the queue stays paused.
            if (oldFunction != newFunction)
            {
                if (newFunction != null)
                {
                    ((Queue)_ownerContext).Resume();
                }
            }

            return true;
        }

        /// <summary>
        ///     Adds all drivers given in the <paramref name="newCreationInformation" />, and removes all drivers given therein.
        ///     Other drivers which are already attached to this instance remain attached.
        /// </summary>
        /// <param name="newCreationInformation">A set of drivers to be attached.</param>
        /// <param name="checkOnly">Whether the update should only be checked, not performed.</param>
        /// <returns><see langword="false" /> when there are no changes to the drivers, <see langword="true" /> otherwise.</returns>
        public bool UpdateDrivers(CreationInformation newCreationInformation, bool checkOnly = false)
        {
            // A check-only call runs concurrently with other operations because it changes
            // nothing; a real update runs exclusively. The Sync flag ensures updated is set before
            // the method returns. DriverMayBeStopped is absent, so a stopped manager fails in
            // ExecuteOperationCore with InvalidOperationException.
            var options =
                ExecutionOptions.Sync
                | (checkOnly ? ExecutionOptions.Concurrent : ExecutionOptions.Exclusive)
                | ExecutionOptions.DriverMayAbsent
                | ExecutionOptions.StateSwitch;
            // Nullable so the assertion can confirm that the scheduled action actually ran.
            bool? updated = null;
            ExecuteOperationCore(ct => updated = UpdateDrivers(newCreationInformation, ct, checkOnly), CancellationToken.None, options);
            Debug.Assert(updated != null, "updated != null");
            return updated.Value;
        }

        /// <summary>
        /// Builds up to two host contexts for a driver: a monitor context when CanMonitor is set
        /// and a driver context when CanDrive is set. Each has its own callback dispatcher, whose
        /// events are subscribed here before the host can call back.
        /// </summary>
        private void CreateDriverAndMonitorContexts(State state, DriverState driverState)
        {
            if (driverState.Capabilities.CanMonitor)
            {
                var monitorCallbackDispatcher = new DriverCallbackDispatcher();
                // Credentials are loaded on the first GetCredential call;
                // LazyThreadSafetyMode.None means the Lazy applies no synchronization to that
                // first load.
                var monitorHostContext = new DriverHostContext
                {
                    CredentialFactory = new Lazy<NetworkCredential>(
                        () => DriverHostCredentialVault.LoadCredentialForMonitor(_ownerContext.QueueId, driverState.Driver.Id),
                        LazyThreadSafetyMode.None),
                    IsolationMode = Configuration.GetDriverIsolationMode(driverState.Driver.Id),
                    ModulePath = driverState.Driver.MonitorDll,
                };
                var monitorContext = new MonitorContext(_ownerContext, monitorCallbackDispatcher, driverState.Driver,
                                                        monitorHostContext);
                // Events raised by the monitor host are routed through DispatchEvent with this
                // monitor context as the sender.
                monitorCallbackDispatcher.EventNotified += request => DispatchEvent(monitorContext, request);
                driverState.MonitorContext = monitorContext;
                // Only the selected Monitor driver feeds the shared DeviceMonitor; other
                // monitor-capable drivers are tracked as inactive.
                if (driverState.Driver == state.Monitor)
                {
                    TrackMonitor(state, driverState, monitorCallbackDispatcher);
                }
                else
                {
                    TrackInactiveMonitor(state, driverState, monitorCallbackDispatcher);
                }
                // Loading starts only after all handlers above are attached.
                monitorContext.LoadMonitorAsync();
            }

            if (driverState.Capabilities.CanDrive)
            {
                var driverCallbackDispatcher = new DriverCallbackDispatcher();
                var driverHostContext = new DriverHostContext
                {
                    CredentialFactory = new Lazy<NetworkCredential>(
                        () => DriverHostCredentialVault.LoadCredentialForDriver(_ownerContext.QueueId, driverState.Driver.Id),
                        LazyThreadSafetyMode.None),
                    IsolationMode = Configuration.GetDriverIsolationMode(driverState.Driver.Id),
                    ModulePath = driverState.Driver.DriverDll,
                };
                var driverContext = new DriverContext(_ownerContext, driverCallbackDispatcher, driverState.Driver,
                                                      driverHostContext);
                // The driver's own state changes are forwarded to this manager's
                // DriverStateChanged event.
                driverContext.DriverStateChanged += DriverStateChanged;
                // Each delegated request gets a fresh dispatcher object, so its _response field
                // belongs to that single request.
                driverCallbackDispatcher.OperationDelegated += request => new DelegatedOperationDispatcher
                {
                    OperationExecutor = this,
                    OwnerContext = _ownerContext,
                    Requestor = driverContext,
                }.Dispatch(request);
                driverCallbackDispatcher.PropertyChanged += properties =>
                {
                    // Replaces the stored properties with string-valued copies, which
                    // GetAsyncState later reports.
                    driverState.Properties = properties.Select(p => new PropertyPO
                    {
                        Name = p.Name,
                        Value = p.Value.ToString(),
                    }).ToImmutableArray();
                    DriverStateChanged();
                };
                // Driver events go through the same DispatchEvent path as monitor events, with the
                // driver context as the sender.
                driverCallbackDispatcher.EventNotified += request => DispatchEvent(driverContext, request);
                driverState.DriverContext = driverContext;
            }
        }

        /// <summary>
        /// Sends the start notification to the monitor first and then to the driver. Created maps
        /// to NotifyDeviceAdded and Restored to NotifyAttachToDevice; any other reason throws
        /// ArgumentException before anything is logged as initialized.
        /// </summary>
        private void InitializeDriverAndMonitor(DriverState driverState, Queue.StartReason reason)
        {
            if (driverState.MonitorContext != null)
            {
                Log.Trace("Initializing monitor...");
                switch (reason)
                {
                    case Queue.StartReason.Created:
                        driverState.MonitorContext.NotifyDeviceAdded();
                        break;
                    case Queue.StartReason.Restored:
                        driverState.MonitorContext.NotifyAttachToDevice();
                        break;
                    default:
                        throw new ArgumentException("Invalid start reason.");
                }
                Log.Info("Initialized monitor.");
            }

            if (driverState.DriverContext != null)
            {
                Log.Trace("Initializing driver...");
                switch (reason)
                {
                    case Queue.StartReason.Created:
                        driverState.DriverContext.NotifyDeviceAdded();
                        break;
                    case Queue.StartReason.Restored:
                        driverState.DriverContext.NotifyAttachToDevice();
                        break;
                    default:
                        throw new ArgumentException("Invalid start reason.");
                }
                Log.Info("Initialized driver.");
            }
        }

        /// <summary>
        /// Notifies the driver first and then the monitor, the reverse of initialization. A failure
        /// in either step is logged and swallowed, so the other step and other drivers still run;
        /// this includes the ArgumentException raised for an unknown reason.
        /// </summary>
        private void DeinitializeDriverAndMonitor(DriverState driverState, Queue.StopReason reason)
        {
            if (driverState.DriverContext != null)
            {
                Log.Trace("Deinitializing driver...");
                try
                {
                    switch (reason)
                    {
                        case Queue.StopReason.Shutdown:
                            driverState.DriverContext.NotifyDetachFromDevice();
                            break;
                        case Queue.StopReason.Deletion:
                            driverState.DriverContext.NotifyDeviceRemoval();
                            break;
                        default:
                            throw new ArgumentException("Invalid stop reason.");
                    }
                    Log.Info("Deinitialized driver.");
                }
                catch (Exception e)
                {
                    // The exception is passed through TaskHelper.GetBaseException before its type
                    // and message are logged.
                    e = TaskHelper.GetBaseException(e);
                    Log.FatalError("Driver deinitialization failed: {0}: {1}", e.GetType().Name, e.Message);
                }
            }

            if (driverState.MonitorContext != null)
            {
                Log.Trace("Deinitializing monitor...");
                try
                {
                    switch (reason)
                    {
                        case Queue.StopReason.Shutdown:
                            driverState.MonitorContext.NotifyDetachFromDevice();
                            break;
                        case Queue.StopReason.Deletion:
                            driverState.MonitorContext.NotifyDeviceRemoval();
                            break;
                        default:
                            throw new ArgumentException("Invalid stop reason.");
                    }
                    Log.Info("Deinitialized monitor.");
                }
                catch (Exception e)
                {
                    e = TaskHelper.GetBaseException(e);
                    Log.FatalError("Monitor deinitialization failed: {0}: {1}", e.GetType().Name, e.Message);
                }
            }
        }

        /// <summary>
        ///     Takes a snapshot of the current state of the drivers.
        /// </summary>
        /// <param name="details">The details to include in the snapshot.</param>
        public DriverManagerStateSnapshot GetAsyncState(DriverStateDetails details)
        {
            // Reads _state once without scheduling, so the snapshot may be taken while an
            // operation runs but never mixes two states.
            var state = _state;
            var snapshot = new DriverManagerStateSnapshot
            {
                ErrorMessage = state.ErrorMessage,
                Monitor = state.Monitor,
            };
            var driverSnapshots = new List<DriverStateSnapshot>(state.Drivers.Count());
            var hasFunction = false;
            foreach (var driverState in state.Drivers)
            {
                var driverSnapshot = new DriverStateSnapshot { Driver = driverState.Driver };
                if (driverState.Driver.IsFunction)
                {
                    hasFunction = true;
                }

                if (state.IsRunning)
                {
                    // Busy is taken from the driver context, then from the monitor context, and
                    // defaults to false when neither exists.
                    driverSnapshot.IsBusy = driverState.DriverContext?.IsBusy ?? driverState.MonitorContext?.IsBusy ?? false;
                    driverSnapshot.DriverError = driverState.DriverContext?.GetAsyncFailureReason();
                    driverSnapshot.MonitorError = driverState.MonitorContext?.GetAsyncFailureReason();
                    // Only the entry of the selected Monitor supplies the device state; in a
                    // running state that Monitor was wired by TrackMonitor, which created
                    // DeviceMonitor.
                    if (details.HasFlag(DriverStateDetails.DeviceState) && state.Monitor == driverState.Driver)
                    {
                        snapshot.DeviceState = state.DeviceMonitor.CurrentDeviceState;
                    }
                }
                else
                {
                    driverSnapshot.IsBusy = false;
                }

                if (details.HasFlag(DriverStateDetails.Properties))
                {
                    driverSnapshot.Properties = driverState.Properties;
                }

                if (details.HasFlag(DriverStateDetails.Capabilities))
                {
                    driverSnapshot.Capabilities = driverState.Capabilities;
                    // Capabilities of all drivers are combined with the + operator of
                    // DriverCapabilities; for example, with drivers A and B, the result is A's
                    // capabilities + B's.
                    snapshot.Capabilities = snapshot.Capabilities.HasValue
                        ? snapshot.Capabilities + driverState.Capabilities
                        : driverState.Capabilities;
                }

                driverSnapshots.Add(driverSnapshot);
            }

            snapshot.DriverStates = driverSnapshots.ToImmutableArray();
            if (!hasFunction)
            {
                // Without a function driver, the combined capabilities are dropped even if they
                // were collected, while the per-driver capabilities remain.
                snapshot.Capabilities = null;
            }
            return snapshot;
        }

        #region Driver state tracking

        /// <summary>
        ///     Event raised when the state of any (and thus potentially all) of the monitors managed by this instance updated.
        /// </summary>
        /// <remarks>
        ///     The event may be raised on a foreign thread.
        /// </remarks>
        public event Action MonitorStateChanged;

        /// <summary>
        ///     Event raised when the state of any (and potentially all) of the driver instances managed by this queue changed.
        /// </summary>
        /// <remarks>
        ///     The event may be raised on a foreign thread.
        /// </remarks>
        public event Action DriverStateChanged;

        /// <summary>
        ///     Event raised when the state of the device changes as reported by the monitor driver instance.
        /// </summary>
        public event Action<DeviceState> DeviceStateChanged;

        #endregion

        /// <summary>
        ///     Checks whether the driver is of a class that can be managed by this instance.
        /// </summary>
        internal static bool SupportsDriver(Driver driver)
        {
            // Extensions are not filtered here; CreateStoppedState adds them separately.
            if (driver.ClassId == KnownDriverClass.Function)
            {
                return true;
            }
            if (driver.ClassId == KnownDriverClass.DeviceMonitor)
            {
                return true;
            }
            return false;
        }

        #region Thread synchronization

        /// <summary>
        /// Wait between processor allocation attempts in Process; the loop checks the overall
        /// timeout after each wait.
        /// </summary>
        private static readonly TimeSpan AllocateProcessorInterval = TimeSpan.FromSeconds(5);

        /// <summary>
        ///     Defines how a driver operation should be treated.
        /// </summary>
        [Flags]
        private enum ExecutionOptions
        {
            /// <summary>Pseudo-option that can be used for more explicit coding.</summary>
            None = 0,
            /// <summary>
            /// Sync and Concurrent are zero, so HasFlag on them is always true; only the Async and
            /// Exclusive bits are tested. Example: Sync | Exclusive | DriverMayAbsent | StateSwitch
            /// = 0 + 2 + 4 + 16 = 22.
            /// </summary>
            Sync = 0,
            Async = 1 << 0, // 1

            Concurrent = 0,
            Exclusive = 1 << 1, // 2
            DriverMayAbsent = 1 << 2, // 4
            DriverMayBeStopped = 1 << 3, // 8
            StateSwitch = 1 << 4, // 16
        }

        /// <summary>Stores whether an operation is running on this thread and whether it is exclusive.</summary>
        [ThreadStatic]
        private static bool? _isExclusiveOperation;

        /// <summary>
        /// Wraps an action with precondition checks and a per-thread re-entrance marker, then runs
        /// it on the scheduler. With Async it returns the scheduler's task; otherwise it blocks
        /// until the action finishes and returns null.
        /// </summary>
        private Task ExecuteOperationCore(Action<CancellationToken> action, CancellationToken cancellationToken,
                                          ExecutionOptions options)
        {
            var taskOptions = DriverTaskOptions.None;
            if (options.HasFlag(ExecutionOptions.Exclusive))
            {
                // Exclusive operations are also submitted with CancelConcurrent.
                taskOptions |= DriverTaskOptions.Exclusive;
                taskOptions |= DriverTaskOptions.CancelConcurrent;
            }
            else
            {
                taskOptions |= DriverTaskOptions.None;
            }

            // The checks run inside the scheduled action, so they see the _state that is current
            // when the action starts rather than when it was queued.
            Action<CancellationToken> taskAction = ct =>
            {
                // Do not permit any operation when a previous one failed.
                if (!options.HasFlag(ExecutionOptions.StateSwitch) && _state.ErrorMessage != null)
                {
                    // While a conflict error is recorded, only StateSwitch operations (start,
                    // stop, update) can run.
                    throw new InvalidOperationException(_state.ErrorMessage);
                }

                if (_isExclusiveOperation != null)
                {
                    // The marker is thread-static, so this catches an operation that is executed
                    // again on a thread already running one; DispatchEvent avoids it by running
                    // IsInsideOperation events directly.
                    throw new LogicErrorException("Another driver operation is already running.");
                }
                // Records whether the running operation is exclusive, for the thread that runs it.
                _isExclusiveOperation = options.HasFlag(ExecutionOptions.Exclusive);

                try
                {
                    if (!options.HasFlag(ExecutionOptions.DriverMayAbsent) && !_state.Drivers.Any())
                    {
                        // Requires at least one DriverState unless DriverMayAbsent is set;
                        // extensions count as drivers here.
                        throw new DriverNotAssignedException();
                    }

                    if (!options.HasFlag(ExecutionOptions.DriverMayBeStopped) && !_state.IsRunning)
                    {
                        // Requires a running state unless DriverMayBeStopped is set.
                        throw new InvalidOperationException("Cannot execute driver operation.");
                    }

                    action(ct);
                }
                finally
                {
                    // Cleared even when the action throws, so the next operation on this thread is
                    // not rejected.
                    _isExclusiveOperation = null;
                }
            };

            if (options.HasFlag(ExecutionOptions.Async))
            {
                return _taskScheduler.ExecuteTaskAsync(taskAction, cancellationToken, taskOptions);
            }

            _taskScheduler.ExecuteTask(taskAction, cancellationToken, taskOptions);
            return null;
        }

        [Conditional("DEBUG")]
        private void EnsureOutsideOperation()
        {
            if (_isExclusiveOperation != null)
            {
                throw new LogicErrorException("Cannot schedule an operation from within another operation.");
            }
        }

        [Conditional("DEBUG")]
        private void EnsureInsideOperation()
        {
            if (_isExclusiveOperation == null)
            {
                throw new LogicErrorException("Cannot perform this action outside an operation.");
            }
        }

        [Conditional("DEBUG")]
        private void EnsureExlusiveOperation()
        {
            if (_isExclusiveOperation != true)
            {
                throw new LogicErrorException(
                    "Cannot perform this action outside an operation running exclusively.");
            }
        }

        #endregion

        #region Driver operation handling

        /// <summary>
        /// Offers an operation to each driver in load order. The filter decides per driver whether
        /// to skip it, run it and continue, or run it and stop. The call counts as handled once any
        /// driver completes the operation. A NotSupportedOperationException moves on to the next
        /// driver; other exceptions propagate. The None options require drivers, a running state
        /// and no recorded conflict.
        /// </summary>
        public void ExecuteOperation(Action<IDriverOperationContext> operation,
                                     Func<IDriverOperationContext, DriverFilterResult> filter,
                                     CancellationToken cancellationToken)
        {
            var handled = false;
            ExceptionDispatchInfo error = null;
            ExecuteOperationCore(ct =>
            {
                foreach (var driverState in _state.Drivers)
                {
                    ct.ThrowIfCancellationRequested();
                    // Built per driver; the lambdas below capture this driverState and token so
                    // the filter and operation can query capabilities lazily.
                    var operationContext = new DriverOperationContext
                    {
                        CancellationToken = ct,
                        DriverContext = driverState.DriverContext,
                        MonitorContext = driverState.MonitorContext,
                        DeviceMonitor = _state.DeviceMonitor,
                    };
                    // For filter drivers the manifest is ensured first and cached on the
                    // DriverState; processors are then read from the driver context.
                    operationContext.GetGetProcessors = () =>
                    {
                        if (driverState.Driver.IsFilter)
                        {
                            GetFilterDriverManifest(driverState, ct);
                        }
                        return operationContext.DriverContext.GetProcessorsAsync();
                    };
                    // Non-filter drivers can always control resources and process requests; filter
                    // drivers answer from their manifest.
                    operationContext.GetCanControlResource = () =>
                        !driverState.Driver.IsFilter || GetFilterDriverManifest(driverState, ct).CanControlResource;
                    operationContext.GetCanProcessRequest = () =>
                        !driverState.Driver.IsFilter || GetFilterDriverManifest(driverState, ct).CanProcessRequest;

                    var filterResult = filter(operationContext);
                    if (filterResult == DriverFilterResult.Skip)
                    {
                        continue;
                    }

                    try
                    {
                        operation(operationContext);
                        handled = true;
                        // Stop ends the iteration only after a successful run; if the driver
                        // reports the operation as unsupported, later drivers are still tried.
                        if (filterResult == DriverFilterResult.Stop)
                        {
                            return;
                        }
                    }
                    catch (NotSupportedOperationException e)
                    {
                        // Only the most recent unsupported error is kept and rethrown if no driver
                        // handles the operation.
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                }
            }, cancellationToken, ExecutionOptions.None);

            // Read after the synchronous scheduler call returns, so the flags reflect the finished
            // iteration.
            if (!handled)
            {
                error?.Throw();
                throw new NotSupportedOperationException("No suitable driver to perform this operation.");
            }
        }

        /// <summary>
        /// Processors are cached on the current State, so every state swap (start, stop, update)
        /// clears the cache; the first call after a swap computes them under the scheduler. Because
        /// only DriverMayAbsent is set, that computation requires a running state.
        /// </summary>
        public IEnumerable<ProcessorInformationDto> GetProcessors(CancellationToken cancellationToken)
        {
            var processors = _state.Processors;
            if (processors == null)
            {
                ExecuteOperationCore(ct =>
                {
                    var driverState = _state.Drivers.FirstOrDefault();
                    if (driverState != null)
                    {
                        // The first driver in load order determines the list: a filter yields its
                        // manifest's processors, which include the drivers behind it, and any
                        // other driver yields its own processors.
                        processors = driverState.Driver.IsFilter
                            ? GetFilterDriverManifest(driverState, ct).Processors
                            : driverState.DriverContext.GetProcessorsAsync();
                    }
                    // An empty state caches an empty list, so later calls return it without
                    // scheduling.
                    processors = processors ?? Enumerable.Empty<ProcessorInformationDto>();
                    _state.Processors = processors;
                }, cancellationToken, ExecutionOptions.DriverMayAbsent);
            }
            return processors;
        }

        /// <summary>
        /// Blocks until the filter's cached manifest task completes. The factory first resolves the
        /// next driver in load order, recursing through consecutive filters. Example: [F1, F2, D]
        /// gives F1 a manifest that joins F2's processors, which already join D's, with F1's own
        /// processors.
        /// </summary>
        private FilterDriverManifest GetFilterDriverManifest(DriverState filterDriverState,
                                                             CancellationToken cancellationToken)
        {
            return Nordeno.Threading.TaskExtensions.AwaitBlocking(filterDriverState.GetFilterDriverManifestAsync(() =>
            {
                cancellationToken.ThrowIfCancellationRequested();

                // The filter driver is placed in front of the driver that follows it.
                var nextDriverState = _state.Drivers.SkipWhile(s => s != filterDriverState).Skip(1).FirstOrDefault();
                if (nextDriverState == null)
                {
                    // A filter with no driver after it gets the default manifest.
                    return FilterDriverManifest.Default;
                }

                // A following filter's processors come from its own cached manifest, which is
                // built recursively on first use.
                var nextProcessors = nextDriverState.Driver.IsFilter
                    ? GetFilterDriverManifest(nextDriverState, cancellationToken).Processors
                    : nextDriverState.DriverContext.GetProcessorsAsync();

                FilterDriverManifest manifest;
                if (filterDriverState.Driver.IsExtension)
                {
                    // Extension filters build their manifest via InitializeExtensionOnce, which
                    // needs the function driver; First throws if the state has none.
                    manifest = filterDriverState.DriverContext.InitializeExtensionOnce(
                        cancellationToken, _state.Drivers.First(s => s.Driver.IsFunction).Driver, nextProcessors);
                }
                else
                {
                    // A non-extension filter can control resources and process requests only when
                    // it has a driver context, meaning CanDrive was set.
                    manifest = new FilterDriverManifest
                    {
                        CanControlResource = filterDriverState.DriverContext != null,
                        CanProcessRequest = filterDriverState.DriverContext != null,
                    };
                    if (filterDriverState.DriverContext != null)
                    {
                        // The filter's own processors are joined with those of the following
                        // driver.
                        manifest.Processors = ProcessorListUpdater.Join(nextProcessors,
                            filterDriverState.DriverContext.GetProcessorsAsync());
                    }
                    else
                    {
                        // A filter without a driver context passes the following driver's
                        // processors through unchanged.
                        manifest.Processors = nextProcessors;
                    }
                }
                return manifest;
            }, cancellationToken));
        }

        [Conditional("DEBUG")]
        private void LogProcessors(DriverState driverState, IEnumerable<ProcessorInformationDto> processors)
        {
            var processorOwners = new Dictionary<Guid, Driver>();
            foreach (var state in _state.Drivers)
            {
                foreach (var processor in state.DriverContext.GetProcessorsAsync())
                {
                    if (!processorOwners.ContainsKey(processor.Id))
                    {
                        processorOwners.Add(processor.Id, state.Driver);
                    }
                }
            }

            var message = new StringBuilder();
            message.Append($"The processor mapping for the {driverState.Driver}:");
            foreach (var processor in processors)
            {
                var owner = processorOwners[processor.Id];
                message.AppendLine();
                message.Append($"{processor.Id}  {processor.DisplayName} -> {owner.Name} {owner.Version}");
            }
        }

        /// <summary>
        /// Handles one delegated request from a driver host. It runs the request on the first
        /// driver after the requester in load order that can perform it, and stores the result for
        /// Dispatch to return.
        /// </summary>
        private sealed class DelegatedOperationDispatcher
        {
            public IObjectContext OwnerContext { get; set; }
            public IDriverOperationExecutor OperationExecutor { get; set; }
            public DriverContext Requestor { get; set; }

            /// <summary>
            /// Set inside the executed operation; stays null if no operation assigns it.
            /// </summary>
            private OperationResponse _response;

            /// <summary>
            /// The filter skips every driver up to and including the requester, then stops at the
            /// first one able to control a driver or monitor resource. Example: [A, R, B, C] with
            /// requester R, where B cannot and C can, runs on C only.
            /// </summary>
            private void ControlResource(ControlResourceRequest request)
            {
                var foundRequestor = false;
                OperationExecutor.ExecuteOperation(context =>
                {
                    Debug.Assert(request != null, "request != null");

                    IFileBatch outputBatch = null;
                    if (request.OutputDirectory != null)
                    {
                        // The output batch is opened only when an output directory is given, with
                        // write and delete access.
                        outputBatch = OwnerContext.FileServer.GetFileBatch(request.OutputDirectory,
                            FileBatchAccess.Write | FileBatchAccess.Delete, FileBatchOptions.NoFlush);
                    }
                    try
                    {
                        var controller = new DriverResourceController
                        {
                            Action = request.Action,
                            InputItems = request.InputItems,
                            InputParameters = request.InputParameters,
                            OutputItems = outputBatch,
                            ResourceName = request.ResourceName,
                        };
                        if (!request.ProgressDisabled)
                        {
                            // Progress reports are forwarded to the requester under the delegated
                            // operation's id.
                            controller.ProgressChanged =
                                report => Requestor.NotifyDelegatedOperationProgressChanged(request.OperationId, report);
                        }

                        controller.Execute(context);
                        _response = new ControlResourceResponse
                        {
                            OutputProperties = controller.OutputProperties?.Select(p => new DriverWrapperContracts.Property
                            {
                                Name = p.Name,
                                Value = p.Value,
                            }).ToArray(),
                            Status = OperationStatus.Success,
                        };
                    }
                    catch
                    {
                        // Partial output is deleted before the exception is rethrown to
                        // ExecuteOperation.
                        outputBatch?.Delete();
                        throw;
                    }
                }, context =>
                {
                    if (context.DriverContext == Requestor)
                    {
                        foundRequestor = true;
                        return DriverFilterResult.Skip;
                    }

                    if (!foundRequestor)
                    {
                        return DriverFilterResult.Skip;
                    }
                    if (!context.CanControlDriverResource()
                        && !context.CanControlMonitorResource)
                    {
                        return DriverFilterResult.Skip;
                    }

                    // The caller context should use resources consistently.
                    return DriverFilterResult.Stop;
                }, Requestor.GetCancellationTokenForOperationDelegator(request.OperationId));
            }

            /// <summary>
            /// Finds the first driver after the requester that owns the requested processors. It
            /// then polls for allocation until the configured timeout, runs the processing, and
            /// always releases the allocated processor.
            /// </summary>
            private void Process(ProcessRequest request)
            {
                var foundRequestor = false;
                OperationExecutor.ExecuteOperation(context =>
                {
                    // Try to get the processor when it becomes free. Processors to be used may be busy when prepared
                    // jobs are being printed.
                    var totalWait = OwnerContext.Configuration.DriverProcessTimeout;
                    DateTime waitFrom = DateTime.UtcNow;
                    var waiting = false;
                    var allocated = false;
                    int allocatedProcessorId;
                    do
                    {
                        // Any result other than Occupied ends the loop as allocated.
                        if (context.DriverContext.AllocateProcessors(request.ProcessorIds,
                                                                     out allocatedProcessorId) != ProcessorAllocationResult.Occupied)
                        {
                            allocated = true;
                            break;
                        }

                        if (!waiting)
                        {
                            OwnerContext.Log.Trace("Waiting for the processor(s) availability...");
                            waiting = true;
                        }
                        // Wakes early on cancellation and then throws; otherwise it retries after
                        // the interval. With a 30 s timeout this gives about six attempts, at 0,
                        // 5, 10, 15, 20 and 25 s.
                        context.CancellationToken.WaitHandle.WaitOne(AllocateProcessorInterval);
                        context.CancellationToken.ThrowIfCancellationRequested();
                        // The timeout is calculated even when the service is busy with non-processor tasks.
                        // This is to eliminate a hypothetical case when the processor is permanently locked up
                        // and the configuration timeout value is too big to break out of the loop in a sane
                        // time.
                    } while (DateTime.UtcNow - waitFrom < totalWait);

                    if (!allocated)
                    {
                        // Reached only when every attempt found the processors occupied until the
                        // deadline passed.
                        throw new TimeoutException(
                            $"Could not allocate the processors within the allotted {totalWait}.");
                    }

                    try
                    {
                        // Progress is passed as null when the request disables it.
                        _response = context.DriverContext.Process(
                            allocatedProcessorId,
                            request.ProgressDisabled ? null : (Action<string>)(report =>
                                Requestor.NotifyDelegatedOperationProgressChanged(request.OperationId, report)),
                            context.CancellationToken, request.InputDirectory, request.OutputDirectory,
                            request.ProcessorIds,
                            false);
                    }
                    finally
                    {
                        // Released whether processing succeeded or threw.
                        context.DriverContext.ReleaseProcessors(allocatedProcessorId);
                    }
                }, context =>
                {
                    if (context.DriverContext == Requestor)
                    {
                        foundRequestor = true;
                        return DriverFilterResult.Skip;
                    }

                    if (!foundRequestor)
                    {
                        return DriverFilterResult.Skip;
                    }

                    // CanProcess throws when the ids span several drivers; the filter runs outside
                    // ExecuteOperation's try, so that exception propagates to the requester.
                    if (!context.CanProcess(request.ProcessorIds))
                    {
                        return DriverFilterResult.Skip;
                    }

                    // The caller context should use resources consistently.
                    return DriverFilterResult.Stop;
                }, Requestor.GetCancellationTokenForOperationDelegator(request.OperationId));
            }

            /// <summary>
            /// Forwards opaque request data to the first driver after the requester that can
            /// process requests.
            /// </summary>
            private void ProcessRequest(ProcessRequestRequest request)
            {
                var foundRequestor = false;
                OperationExecutor.ExecuteOperation(context =>
                {
                    _response = new ProcessRequestResponse
                    {
                        Data = context.DriverContext.ProcessRequest(context.CancellationToken, request.Data),
                        Status = OperationStatus.Success,
                    };
                }, context =>
                {
                    if (context.DriverContext == Requestor)
                    {
                        foundRequestor = true;
                        return DriverFilterResult.Skip;
                    }

                    if (!foundRequestor)
                    {
                        return DriverFilterResult.Skip;
                    }

                    if (!context.CanProcessRequest())
                    {
                        return DriverFilterResult.Skip;
                    }

                    // The caller context should use resources consistently.
                    return DriverFilterResult.Stop;
                }, Requestor.GetCancellationTokenForOperationDelegator(request.OperationId));
            }

            /// <summary>
            /// Routes the request by its runtime type to one handler and returns the response that
            /// the handler stored; unknown request types throw.
            /// </summary>
            public OperationResponse Dispatch(OperationRequest request)
            {
                switch (request)
                {
                    case ControlResourceRequest controlRequest:
                        ControlResource(controlRequest);
                        break;
                    case ProcessRequest processRequest:
                        Process(processRequest);
                        break;
                    case ProcessRequestRequest processRequestRequest:
                        ProcessRequest(processRequestRequest);
                        break;

                    default:
                        throw new LogicErrorException($"Unsupported delegated operation: {request}");
                }

                return _response;
            }
        }

        #endregion

        #region Driver callback handling

        /// <summary>
        /// Only events that wait for completion are supported. Events raised from within a running
        /// operation are dispatched directly on the calling thread; others are scheduled as a
        /// normal synchronous operation, which requires a running state with drivers and no
        /// recorded conflict.
        /// </summary>
        private NotifyEventResponse DispatchEvent(IDriverEventDispatcher sender, NotifyEventRequest request)
        {
            if (!request.WaitForCompletion)
            {
                throw new NotSupportedException("Events not waiting for completion are not supported.");
            }

            NotifyEventResponse response = null;
            if (request.IsInsideOperation)
            {
                response = DispatchEventCore(sender, request, CancellationToken.None);
            }
            else
            {
                ExecuteOperationCore(ct =>
                {
                    response = DispatchEventCore(sender, request, ct);
                }, CancellationToken.None, ExecutionOptions.None);
            }
            return response;
        }

        /// <summary>
        /// The target list depends on the flags: NotifySelf adds the sender first, and NotifyAll or
        /// not NotifySelf adds every other driver and monitor context in load order. Examples: self
        /// only gives [sender]; NotifySelf off gives the others, stopping at the first success;
        /// both flags give the sender followed by all others.
        /// </summary>
        private NotifyEventResponse DispatchEventCore(IDriverEventDispatcher sender, NotifyEventRequest request,
                                                      CancellationToken cancellationToken)
        {
            var dispatchers = new List<IDriverEventDispatcher>();
            if (request.NotifySelf)
            {
                dispatchers.Add(sender);
            }

            if (request.NotifyAll || !request.NotifySelf)
            {
                foreach (var driverState in _state.Drivers)
                {
                    if (driverState.DriverContext != null && driverState.DriverContext != sender)
                    {
                        dispatchers.Add(driverState.DriverContext);
                    }
                    if (driverState.MonitorContext != null && driverState.MonitorContext != sender)
                    {
                        dispatchers.Add(driverState.MonitorContext);
                    }
                }
            }

            NotifyEventResponse response = null;
            ExceptionDispatchInfo error = null;
            foreach (var dispatcher in dispatchers)
            {
                cancellationToken.ThrowIfCancellationRequested();
                try
                {
                    // A later successful call overwrites the response, so with NotifyAll the last
                    // successful handler's response is returned.
                    response = dispatcher.NotifyEvent(request);
                }
                catch (NotSupportedOperationException)
                {
                    // Handlers that do not support the event are skipped without affecting the
                    // response or the error.
                    continue;
                }
                catch (Exception e) when (IsNonFatalException(e))
                {
                    // Ignored failures only produce a trace warning, and the loop moves on to the
                    // next handler.
                    if (request.ErrorPolicy == NotifyEventErrorPolicy.Ignore)
                    {
                        Trace.TraceWarning($"BPS: Ignored driver event failure: {e}");
                    }
                    else
                    {
                        if (request.ErrorPolicy == NotifyEventErrorPolicy.Throw)
                        {
                            // With the Throw policy the first failure aborts the remaining
                            // handlers.
                            throw;
                        }
                        // Under any other policy the latest failure is remembered and rethrown
                        // after all handlers ran.
                        error = ExceptionDispatchInfo.Capture(e);
                    }
                    continue;
                }

                // Without NotifyAll, the first handler that returns normally ends dispatching.
                if (!request.NotifyAll)
                {
                    break;
                }
            }

            // A remembered failure is thrown even if another handler produced a response.
            error?.Throw();
            if (response == null)
            {
                // Thrown when no handler returned a response, including when the target list is
                // empty.
                throw new NotSupportedOperationException("Unhandled " + request);
            }
            return response;
        }

        /// <summary>
        /// Adapts the host callback interface to events. CreateDriverAndMonitorContexts subscribes
        /// DeviceStateChanged and EventNotified for monitors, and OperationDelegated,
        /// PropertyChanged and EventNotified for drivers.
        /// </summary>
        private sealed class DriverCallbackDispatcher : IDriverCallbackDispatcher
        {
            public event Action<DriverHost.DeviceStateDto> DeviceStateChanged;

            public event Func<NotifyEventRequest, NotifyEventResponse> EventNotified;

            public event Func<OperationRequest, OperationResponse> OperationDelegated;
            public event Action<IEnumerable<DriverWrapperContracts.Property>> PropertyChanged;


            OperationResponse IDriverCallbackDispatcher.DelegateOperation(OperationRequest request)
            {
                // For a Func event the invocation returns the value of the last subscriber; one
                // subscriber is attached here.
                return OperationDelegated(request);
            }

            void IDriverCallbackDispatcher.NotifyDeviceStateChanged(DriverHost.DeviceStateDto deviceState)
            {
                DeviceStateChanged(deviceState);
            }

            NotifyEventResponse IDriverCallbackDispatcher.NotifyEvent(NotifyEventRequest request)
            {
                return EventNotified(request);
            }

            void IDriverCallbackDispatcher.NotifyPropertyChanged(IEnumerable<DriverWrapperContracts.Property> properties)
            {
                PropertyChanged(properties);
            }
        }

        #endregion

        #region Inner types

        /// <summary>
        /// Per-driver view passed to filters and operations; capability checks call the lambdas
        /// that ExecuteOperation sets, so filter manifests are built only when a check is actually
        /// made.
        /// </summary>
        private sealed class DriverOperationContext : IDriverOperationContext
        {
            public CancellationToken CancellationToken { get; set; }
            public DriverContext DriverContext { get; set; }
            public MonitorContext MonitorContext { get; set; }
            public DeviceMonitor DeviceMonitor { get; set; }

            public IEnumerable<ProcessorInformationDto> GetProcessors()
            {
                return GetGetProcessors();
            }

            public bool CanControlDriverResource()
            {
                return GetCanControlResource();
            }

            /// <summary>
            /// Monitor resources can be controlled whenever the driver has a monitor context.
            /// </summary>
            public bool CanControlMonitorResource => MonitorContext != null;

            public bool CanProcessRequest()
            {
                return GetCanProcessRequest();
            }

            /// <summary>
            /// These capability properties read the driver context, which exists only for CanDrive
            /// drivers.
            /// </summary>
            public bool CanGetPrintDetails => DriverContext.DriverCapabilities.CanGetPrintDetails;

            /// <summary>
            /// Returns true when this driver owns any of the ids, and then requires it to own all
            /// of them. Example: with processors {p1, p2}, ids {p1, p2} give true, {p3} gives
            /// false, and {p1, p3} throws.
            /// </summary>
            public bool CanProcess(IEnumerable<Guid> processorIds)
            {
                var processors = GetProcessors();
                if (processors.Any(p => processorIds.Contains(p.Id)))
                {
                    if (!processorIds.All(id => processors.Any(p => p.Id == id)))
                    {
                        throw new NotSupportedException("The processors from different drivers are not supported.");
                    }
                    return true;
                }
                return false;
            }

            public bool CanPrint => DriverContext.DriverCapabilities.CanPrint;
            public bool CanUpload => DriverContext.DriverCapabilities.CanUpload;

            public Func<bool> GetCanControlResource { get; set; }
            public Func<bool> GetCanProcessRequest { get; set; }

            public Func<IEnumerable<ProcessorInformationDto>> GetGetProcessors { get; set; }
        }

        /// <summary>
        ///     Parameters to <see cref="State" />'s constructor.
        /// </summary>
        /// <remarks>
        ///     The owner of the object (the queue) may add or remove drivers, and thus it may recreate the state to make
        ///     these changes happen.
        ///     <para>
        ///         The construction of the state is a complicated process on its own, it must evaluate the driver conflicts
        ///         (for multiple drivers of the same type, e.g. monitor), etc. Thus it helps to encapsulate the changes that
        ///         the queue wants to perform in a separate type.
        ///     </para>
        /// </remarks>
        public struct CreationInformation
        {
            /// <summary>
            ///     Drivers to be added.
            /// </summary>
            /// <remarks>
            ///     Use <see langword="null" /> when not supplying any driver to add.
            /// </remarks>
            public IReadOnlyList<Driver> AddDrivers { get; set; }

            /// <summary>
            ///     Drivers to be removed if they are currently in use (see also <see cref="AddDrivers" />).
            /// </summary>
            /// <remarks>
            ///     Use <see langword="null" /> when not supplying any driver to remove.
            /// </remarks>
            public IReadOnlyList<Driver> RemoveDrivers { get; set; }

            /// <summary>
            ///     Properties of drivers to be added.
            /// </summary>
            /// <remarks>
            ///     This list must have as many elements as <see cref="AddDrivers" /> has. This is only included optionally for
            ///     performance reasons - recreating the driver state in <see cref="DriverManager" /> requires reinstantiating
            ///     drivers, thus it helps to obtain persisted driver properties in advance.
            ///     <para>
            ///         Use <see langword="null" /> when not supplying any driver properties.
            ///     </para>
            /// </remarks>
            public IReadOnlyList<IEnumerable<PropertyPO>> AddDriverProperties { get; set; }

            /// <summary>
            ///     Whether the status monitor is to be active.
            /// </summary>
            public bool IsMonitorEnabled { get; set; }
        }

        /// <summary>
        /// Per-driver entry of a State: capabilities, properties, host contexts and a lazily
        /// computed filter manifest. It is shared between states when UpdateDrivers reuses it, and
        /// it disposes what it holds.
        /// </summary>
        private sealed class DriverState : IDisposable
        {
            /// <summary>
            /// Cached manifest task; it is replaced when faulted so that a failed computation is
            /// retried.
            /// </summary>
            private Task<FilterDriverManifest> _filterDriverManifest;

            public DriverCapabilities Capabilities { get; set; }
            public Driver Driver { get; set; }

            public MonitorContext MonitorContext { get; set; }
            public DriverContext DriverContext { get; set; }

            public IEnumerable<PropertyPO> Properties { get; set; }

            /// <summary>
            /// Disposes the manifest task and both contexts; UpdateDrivers calls this for removed
            /// states, and State.Dispose calls it for every entry.
            /// </summary>
            public void Dispose()
            {
                _filterDriverManifest?.Dispose();
                DriverContext?.Dispose();
                MonitorContext?.Dispose();
            }

            /// <summary>
            /// The copy has no contexts and no manifest, so disposing a stopped state leaves the
            /// contexts owned by the old running state untouched.
            /// </summary>
            public DriverState AsStopped()
            {
                return new DriverState
                {
                    Capabilities = Capabilities,
                    Driver = Driver,
                    Properties = Properties,
                };
            }

            /// <summary>
            /// Keeps the same context instances, so the copy and the original share them; only the
            /// manifest cache starts empty.
            /// </summary>
            public DriverState WithoutFilterDriverManifest()
            {
                return new DriverState
                {
                    Capabilities = Capabilities,
                    Driver = Driver,
                    DriverContext = DriverContext,
                    MonitorContext = MonitorContext,
                    Properties = Properties,
                };
            }

            /// <summary>
            /// Lock-free single computation: a present, non-faulted task is returned as is, even if
            /// another thread is still running it. Otherwise an unstarted task is installed with
            /// CompareExchange, and the thread that wins runs it synchronously. Example: two
            /// callers race on an empty field; one installs and runs its task, and the other loops
            /// and returns that task.
            /// </summary>
            public Task<FilterDriverManifest> GetFilterDriverManifestAsync(Func<FilterDriverManifest> manifestFactory,
                                                                            CancellationToken cancellationToken)
            {
                Task<FilterDriverManifest> newTask = null;

                while (true)
                {
                    var currentTask = _filterDriverManifest;
                    if (currentTask != null)
                    {
                        if (!currentTask.IsFaulted)
                        {
                            return currentTask;
                        }
                    }

                    if (newTask == null)
                    {
                        // Created once per call and reused across CompareExchange retries.
                        newTask = new Task<FilterDriverManifest>(manifestFactory, cancellationToken);
                    }
                    // Succeeds only if the field still holds the task read above; otherwise
                    // another thread changed it and the loop re-reads.
                    if (Interlocked.CompareExchange(ref _filterDriverManifest, newTask, currentTask) == currentTask)
                    {
                        break;
                    }
                }

                // Runs the factory on this thread; its exception is stored in the task and
                // surfaces when the caller blocks on it.
                newTask.RunSynchronously();
                return newTask;
            }
        }

        private sealed class State : IDisposable
        {
            /// <summary>
            /// Shared empty base that CreateStoppedState starts from; it owns nothing, so it has
            /// nothing to dispose.
            /// </summary>
            public static State StoppedAndEmpty { get; }
                = new State { Drivers = Enumerable.Empty<DriverState>() };

            /// <summary>
            /// Disposes every driver entry and the device monitor; StopMonitor does this for the
            /// old state after swapping.
            /// </summary>
            public void Dispose()
            {
                foreach (var driver in Drivers)
                {
                    driver.Dispose();
                }
                DeviceMonitor?.Dispose();
            }

            /// <summary>Gets or sets whether the driver is running - executing a job, performing monitoring, etc.</summary>
            public bool IsRunning { get; set; }

            /// <summary>
            /// Held in load order; GetFilterDriverManifest and ExecuteOperation rely on this order.
            /// </summary>
            public IEnumerable<DriverState> Drivers { get; set; }

            /// <summary>
            /// Cache filled by GetProcessors; null means not yet computed for this state.
            /// </summary>
            public IEnumerable<ProcessorInformationDto> Processors { get; set; }

            /// <summary>
            /// The driver chosen as active monitor, or null when no driver can monitor.
            /// </summary>
            public Driver Monitor { get; set; }

            /// <summary>
            /// Created by TrackMonitor on start or attach, and carried over by UpdateDrivers when
            /// Monitor is unchanged.
            /// </summary>
            public LocalDeviceMonitor DeviceMonitor { get; set; }

            /// <summary>
            /// Set when attached drivers conflict; blocks ordinary operations in
            /// ExecuteOperationCore.
            /// </summary>
            public string ErrorMessage { get; set; }
        }

        /// <summary>
        /// Describes how a host loads a driver or monitor module: module path, isolation mode from
        /// configuration, and lazily loaded credentials.
        /// </summary>
        private sealed class DriverHostContext : IDriverHostContext
        {
            public bool RunUnderInteractiveUser { get; set; }
            public DriverIsolationMode IsolationMode { get; set; }
            public string ModulePath { get; set; }

            public NetworkCredential GetCredential()
            {
                // The first call runs the credential loader; later calls return the same value.
                return CredentialFactory.Value;
            }

            public Lazy<NetworkCredential> CredentialFactory { get; set; }
        }
        #endregion
    }
}
