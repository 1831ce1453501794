/*
 * Starts DriverHost.exe in a separate application domain, connects to it over a duplex WCF channel
 * and drives the simulated printer driver through load, request, unload and a failing request.
 * StartHost creates the named ready and stop events from a fresh host id before the host runs,
 * waits for ready, opens the callback host and then the channel. The Callback class collects
 * completion responses, which the test reads one at a time in the order the operations were
 * issued.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using DriverHost;
using DriverWrapperContracts;
using Xunit;
using Zendeno;
using Service = DriverHost.Configuration.Service;

namespace Print3d.Tests
{
    public class DriverHostTests
    {
        /// <summary>
        /// Multiple concurrency without the synchronization context lets host callbacks run on WCF
        /// threads while the test thread blocks in Take.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false)]
        private sealed class Callback : IServiceCallbackContract
        {
            /// <summary>
            /// Only completion responses are queued here, in arrival order, and Take removes them
            /// one by one.
            /// </summary>
            public readonly BlockingCollection<OperationResponse> Completed = new BlockingCollection<OperationResponse>();

            /// <summary>
            /// Waits at most 30 seconds, so a missing completion fails the test with
            /// TimeoutException instead of hanging it.
            /// </summary>
            public OperationResponse Take() => Completed.TryTake(out var response, TimeSpan.FromSeconds(30)) ? response : throw new TimeoutException();

            public void NotifyOperationCompleted(int operationId, int orderNo, OperationResponse response) => Completed.Add(response);
            public void NotifyOperationProgressChanged(int operationId, int orderNo, OperationProgressDto progress) { }
            public void NotifyDeviceStateChanged(DeviceStateDto state) { }
            public void NotifyProcessorsReleased(int operationId, Guid[] processorIds) { }
            /// <summary>
            /// Returning null answers that no print request exists for any upload id.
            /// </summary>
            public PrintRequest TryGetPrintRequest(string uploadId) => null;
            public void NotifyPropertiesChanged(DriverWrapperContracts.Property[] properties) { }
            public void NotifyPrintDetailsStateChanged(string uploadId, int operationId, PrintDetailsState state) { }
            /// <summary>
            /// Any call to this or DelegateOperation fails the callback with NotSupportedException.
            /// </summary>
            public NotifyEventResponse NotifyEvent(NotifyEventRequest request) => throw new NotSupportedException();
            public OperationResponse DelegateOperation(OperationRequest request) => throw new NotSupportedException();
        }

        /// <summary>
        /// DriverHost.exe and the simulated printer assembly are both loaded from this output
        /// directory.
        /// </summary>
        private static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(Service).Assembly.CodeBase).LocalPath);

        /// <summary>Runs DriverHost.exe in its own application domain as the service does (DriverIsolationMode.InsideAppDomain) and connects to it.</summary>
        private static Task<int> StartHost(Callback callback, out IServiceContract channel, out EventWaitHandle stop)
        {
            // Mono's WCF client would post the host's replies to xunit's synchronization context, which this blocked thread owns.
            SynchronizationContext.SetSynchronizationContext(null);
            // A new host id and free ports on each run keep the event names and listeners of
            // separate runs apart.
            var context = new DriverHost.ExecutionContext
            {
                HostId = Guid.NewGuid(), Port = Service.GetFreePort(), CallbackPort = Service.GetFreePort(), DeviceId = Guid.NewGuid(), DeviceModelId = Guid.NewGuid(),
                ApiVersion = "1.5", LogMutexName = "DriverHostTestsLog", LogDestinations = LogDestinations.None,
            };
            // Manual reset keeps the stop event signalled once set, so the later WaitOne still
            // sees it.
            stop = new EventWaitHandle(false, EventResetMode.ManualReset, Service.GetStopEventName(context.HostId));
            // The ready event exists before the host starts, so its signal cannot be missed.
            using (var ready = new EventWaitHandle(false, EventResetMode.ManualReset, Service.GetReadyEventName(context.HostId)))
            {
                // ApplicationBase makes the new domain resolve assemblies from the test output
                // directory.
                var domain = AppDomain.CreateDomain("DriverHost", null, new AppDomainSetup { ApplicationBase = Bin });
                // Not unloaded, as the service does under Mono: unloading crashes Mono's WCF listeners later.
                var host = Task.Run(() => domain.ExecuteAssembly(Path.Combine(Bin, "DriverHost.exe"), context.ToArguments()));
                Assert.True(ready.WaitOne(TimeSpan.FromSeconds(30)));
                // The callback host must be open before the listener check below, which also
                // inspects CallbackPort.
                Service.OpenCallbackHost(context.HostId, context.CallbackPort, callback);
                // Both ends of the driver host link listen on the loopback interface, not on all interfaces.
                Assert.DoesNotContain(IPGlobalProperties.GetIPGlobalProperties().GetActiveTcpListeners(),
                    e => (e.Port == context.Port || e.Port == context.CallbackPort) && (e.Address.Equals(IPAddress.Any) || e.Address.Equals(IPAddress.IPv6Any)));
                // The returned task completes with the host's exit code, or faults if the host
                // throws.
                channel = Service.CreateChannelFactory(context.HostId, context.Port, callback).CreateChannel();
                return host;
            }
        }

        [Fact]
        public void HostLoadsTheSimulatedPrinterAnswersAndStopsOnFatalError()
        {
            var callback = new Callback();
            var host = StartHost(callback, out var channel, out var stop);
            // Disposing stop here releases the named event even when an assertion fails.
            using (stop)
            {
                // ExecuteOperationAsync only starts the operation; its result arrives through
                // NotifyOperationCompleted.
                channel.ExecuteOperationAsync(new LoadRequest { OperationId = 1, DriverPath = Path.Combine(Bin, "Zendeno.SimulatedPrinter.dll") });
                Assert.Equal(OperationStatus.Completed, callback.Take().Status);
                // The simulated printer reports exactly two processors once loaded.
                Assert.Equal(2, channel.GetProcessors().Length);

                channel.ExecuteOperationAsync(new ProcessRequestRequest { OperationId = 2, Data = "<GetDeviceState/>" });
                var answer = Assert.IsType<ProcessRequestResponse>(callback.Take());
                Assert.StartsWith("<Response request=\"GetDeviceState\">", answer.Data);

                channel.ExecuteOperationAsync(new ProcessRequestRequest { OperationId = 3, Data = "<Unknown/>" });
                // An unrecognised request completes with NotSupported rather than faulting the
                // host.
                Assert.Equal(OperationStatus.NotSupported, callback.Take().Status);

                channel.ExecuteOperationAsync(new UnloadRequest { OperationId = 4 });
                Assert.Equal(OperationStatus.Completed, callback.Take().Status);

                // Nothing is loaded any more: the host's error handler sees a fatal driver error and stops the host with it.
                channel.ExecuteOperationAsync(new ProcessRequestRequest { OperationId = 5, Data = "<GetDeviceState/>" });
                Assert.True(stop.WaitOne(TimeSpan.FromSeconds(30)));
                // The host's run ends by throwing, observed here as AggregateException.
                Assert.Throws<AggregateException>(() => host.GetAwaiter().GetResult());
                // Mono's duplex client channel only closes gracefully at the end of its close timeout.
                ((ICommunicationObject)channel).Abort();
            }
        }
    }
}
