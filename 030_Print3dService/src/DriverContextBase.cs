/*
 * Base for driver contexts that reach configuration, logging, performance and telemetry through
 * the queue context they were built with. Subclasses supply IsBusy and run their control work
 * through ProfileControlResource, which reports each attempt to the performance monitor.
 */
using Nordeno.TelemetryServices.Tracking;
using Zendeno.Telemetry;
using System;
using System.Diagnostics;

namespace Print3dService
{
    internal abstract class DriverContextBase
    {
        public abstract bool IsBusy { get; }

        protected DriverContextBase(IQueueContext ownerContext)
        {
            OwnerContext = ownerContext;
        }

        protected IQueueContext OwnerContext { get; }
        protected Configuration Configuration => OwnerContext.Configuration;
        protected Zendeno.LogBase Log => OwnerContext.Log;
        protected IPerformanceMonitor Performance => OwnerContext.Performance;
        protected Zendeno.Telemetry.ITelemetryService Telemetry => OwnerContext.Telemetry;

        /// <summary>
        /// Times the action and passes elapsed time and any exception to EndResourceControl in
        /// finally, on success or failure; exception stays null on success, and the bare throw
        /// rethrows with the original stack.
        /// </summary>
        protected void ProfileControlResource(Action action)
        {
            var stopwatch = new Stopwatch();
            stopwatch.Start();
            Exception exception = null;
            Performance.BeginResourceControl();
            try
            {
                action();
            }
            catch (Exception ex)
            {
                exception = ex;
                throw;
            }
            finally
            {
                stopwatch.Stop();
                Performance.EndResourceControl(stopwatch.Elapsed, exception);
            }
        }
    }
}
