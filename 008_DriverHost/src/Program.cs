/*
 * Entry point of the host process: reads the execution context from the arguments, sets up
 * logging, then exposes a single DriverHostService on one endpoint and waits. Readiness is
 * announced by setting a named ready event, and the process runs until a named stop event is set,
 * either from outside or by the service's FatalError handler. On a fatal error the host is aborted
 * and the error rethrown inside an AggregateException; otherwise the host is closed and Main
 * returns 0. Both named events are opened, not created, so they must already exist.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;

using DriverHost.Configuration;
using Nordeno.Runtime.InteropServices;
using Nordeno.ServiceModel;
using Zendeno;

namespace DriverHost
{
    public static class Program
    {
        #region Methods

        /// <summary>
        /// A log mutex name is required; a requested console destination is dropped when no parent
        /// console can be attached for certain errors, and a requested file destination opens the
        /// log file. For example, Console and File requested with attaching failing on an invalid
        /// handle give a log that writes only to the file.
        /// </summary>
        private static Log CreateLog(ExecutionContext context)
        {
            if (string.IsNullOrEmpty(context.LogMutexName))
            {
                throw new InvalidOperationException("Invalid startup arguments.");
            }

            var log = new Zendeno.Log(context.LogMutexName);

            LogDestinations destinations = context.LogDestinations;
            if (destinations.HasFlag(LogDestinations.Console) && !NativeMethods.AttachConsole(NativeMethods.ATTACH_PARENT_PROCESS))
            {
                // Read straight after the failed call, before another call can overwrite the last
                // error.
                int lastWin32Error = Marshal.GetLastWin32Error();
                switch (lastWin32Error)
                {
                    case NativeMethods.ERROR_ACCESS_DENIED:
                        // Allow this driver host to continue rather than crash because of some missing permission.
                        break;
                    case NativeMethods.ERROR_INVALID_HANDLE:
                        // This driver host doesn't have a console.
                        destinations &= ~LogDestinations.Console;
                        break;
                    case NativeMethods.ERROR_GEN_FAILURE:
                        // The parent console may not have a buffer (Visual Studio's remote debugger).
                        destinations &= ~LogDestinations.Console;
                        break;
                    default:
                        // Some other unexpected error.
                        MarshalEx.ThrowExceptionForWin32Error(lastWin32Error);
                        break;
                }
            }
            if (destinations.HasFlag(LogDestinations.File))
            {
                log.FlushToDisk = context.LogFlushToDisk;
                log.OpenFile(context.LogPath);
            }
            // Added to the log's existing destinations rather than replacing them.
            log.Destinations |= destinations;

            return log;
        }

        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes", Justification = "This exception will be rethrown in the end.")]
        public static int Main(string[] args)
        {
            ExecutionContext context = ExecutionContext.FromArguments(args);
            using (Log log = CreateLog(context))
            {
                // Both handlers only log; the finally removes them before the log is disposed, so
                // they never write to a disposed log.
                EventHandler<UnobservedTaskExceptionEventArgs> unobservedTaskException = (sender, e) =>
                {
                    log.FatalError("Unobserved {0}: {1}", e.Exception.GetBaseException().GetType().Name, e.Exception.GetBaseException().Message);
                };
                UnhandledExceptionEventHandler unhandledException = (sender, e) =>
                {
                    if (e.ExceptionObject is Exception ex)
                    {
                        log.FatalError("Unhandled {0}: {1}", ex.GetBaseException().GetType().Name, ex.GetBaseException().Message);
                    }
                };
                try
                {
                    TaskScheduler.UnobservedTaskException += unobservedTaskException;
                    AppDomain.CurrentDomain.UnhandledException += unhandledException;

                    // GetCultureInfo throws for an unknown culture name, before any host is
                    // created.
                    var cultureBehavior = new Zendeno.UICultureAwareServiceOperation(CultureInfo.GetCultureInfo(context.CultureName));

                    Exception serviceFatalException = null;
                    using (var service = new DriverHostService(log, context))
                    {
                        var host = new ServiceHost(service);
                        if (!host.Description.Behaviors.Contains(typeof(DriverHostService)))
                        {
                            // Mono doesn't apply the singleton's own IServiceBehavior, which installs its IErrorHandler.
                            host.Description.Behaviors.Add(service);
                        }

                        ServiceEndpoint endpoint = Configuration.Service.CreateEndpoint(context.HostId, context.Port, service);
                        endpoint.Behaviors.Add(cultureBehavior);
                        endpoint.Behaviors.Add(XmlInsecureStringValidator.Default);

                        host.AddServiceEndpoint(endpoint);

                        log.Trace("Opening host at {0}...", endpoint.Address);
                        using (var stopEvent = EventWaitHandle.OpenExisting(Configuration.Service.GetStopEventName(context.HostId)))
                        {
                            // Runs on the thread that raised FatalError: it records the exception,
                            // then wakes the wait below.
                            void serviceFatalErrorHandler(Exception e)
                            {
                                serviceFatalException = e;

                                stopEvent.Set();
                            }

                            service.FatalError += serviceFatalErrorHandler;
                            try
                            {
                                host.Open();
                                log.Trace("Ready to host.");

                                // Set only after the host has opened, so the endpoint already
                                // accepts connections when the event fires.
                                using (var readyEvent = EventWaitHandle.OpenExisting(Configuration.Service.GetReadyEventName(context.HostId)))
                                {
                                    readyEvent.Set();
                                }

                                // Blocks until the stop event is set, by another process or by a
                                // fatal service error.
                                stopEvent.WaitOne();
                            }
                            finally
                            {
                                // Unsubscribed before the stop event is disposed, so a late fatal
                                // error cannot set a disposed handle.
                                service.FatalError -= serviceFatalErrorHandler;
                            }
                        }

                        // We can only close the host now if everything went well.
                        // Otherwise, WCF will hang until stopping the client process.
                        if (serviceFatalException == null)
                        {
                            log.Trace("Closing host...");
                            Zendeno.Utilities.CloseConnection(host);
                            log.Trace("Closed host.");
                        }
                        else
                        {
                            log.Trace("Aborting host...");
                            host.Abort();
                            log.Trace("Aborted host.");

                            // Main then leaves with this exception instead of returning 0,
                            // disposing the service and the log on the way out.
                            throw new AggregateException(serviceFatalException);
                        }
                    }
                }
                finally
                {
                    TaskScheduler.UnobservedTaskException -= unobservedTaskException;
                    AppDomain.CurrentDomain.UnhandledException -= unhandledException;
                }
            }

            return 0;
        }

        #endregion
    }
}
