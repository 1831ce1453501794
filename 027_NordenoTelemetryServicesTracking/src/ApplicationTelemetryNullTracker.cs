/*
 * Implements the tracker contract without recording anything. Each tracking method and Flush
 * either does nothing or, when the instance was built as disabled, throws
 * InvalidOperationException. The flag is fixed at construction and checked first by
 * ThrowIfDisabled, so a disabled tracker turns any call into an error while an enabled one quietly
 * discards data. Operation tracking hands back a fresh placeholder operation that accepts writes
 * and sends them nowhere.
 */
using System;
using System.Collections.Generic;

namespace Nordeno.TelemetryServices.Tracking
{
    internal sealed class ApplicationTelemetryNullTracker : IApplicationTelemetryTracker
    {
        /// <summary>
        /// When true every tracking call throws; when false calls are accepted and ignored.
        /// </summary>
        private readonly bool _disabled;

        public ApplicationTelemetryNullTracker(bool disabled)
        {
            _disabled = disabled;
        }

        private void ThrowIfDisabled()
        {
            if (_disabled)
                throw new InvalidOperationException("This telemetry tracker is disabled.");
        }

        /// <summary>
        /// Each instance gets its own empty dictionaries and Success value, so a caller's writes
        /// stay readable on that instance but go nowhere; Dispose does nothing.
        /// </summary>
        private sealed class OperationTelemetryNullTracker : IOperationTelemetryTracker
        {
            public IDictionary<string, string> Properties { get; } = new Dictionary<string, string>();

            public IDictionary<string, double> Metrics { get; } = new Dictionary<string, double>();

            /// <summary>
            /// Private so instances come only through Create.
            /// </summary>
            private OperationTelemetryNullTracker()
            {
            }

            public bool? Success { get; set; }

            public void Dispose()
            {
            }

            public static IOperationTelemetryTracker Create() => new OperationTelemetryNullTracker();
        }

        /// <summary>
        /// These three identifiers are never assigned, so they always read null, and reading them
        /// does not throw even when disabled.
        /// </summary>
        public string DeviceId { get; }

        public string SessionId { get; }

        public string UserId { get; }

        public void Flush()
        {
            ThrowIfDisabled();
        }

        public void TrackEnvironmentInformation()
        {
            ThrowIfDisabled();
        }

        public void TrackPageView(string pageName)
        {
            ThrowIfDisabled();
        }

        public void TrackPageView(string pageName, IReadOnlyDictionary<string, string> properties)
        {
            ThrowIfDisabled();
        }

        public void TrackPageView(string pageName, IReadOnlyDictionary<string, string> properties, IReadOnlyDictionary<string, double> metrics)
        {
            ThrowIfDisabled();
        }

        public void TrackTrace(string message)
        {
            ThrowIfDisabled();
        }

        public void TrackTrace(SeverityLevel severity, string message)
        {
            ThrowIfDisabled();
        }

        public void TrackTrace(SeverityLevel severity, string message, IReadOnlyDictionary<string, string> properties)
        {
            ThrowIfDisabled();
        }

        public void TrackEvent(string name)
        {
            ThrowIfDisabled();
        }

        public void TrackEvent(string name, IReadOnlyDictionary<string, string> properties)
        {
            ThrowIfDisabled();
        }

        public void TrackEvent(string name, IReadOnlyDictionary<string, string> properties, IReadOnlyDictionary<string, double> metrics)
        {
            ThrowIfDisabled();
        }

        /// <summary>
        /// The disabled check runs before creation, so a disabled tracker throws rather than
        /// handing out an operation.
        /// </summary>
        public IOperationTelemetryTracker TrackOperation(string operationName)
        {
            ThrowIfDisabled();
            return OperationTelemetryNullTracker.Create();
        }

        /// <summary>
        /// The properties and metrics arguments are ignored here and in the next overload; the
        /// returned operation starts empty.
        /// </summary>
        public IOperationTelemetryTracker TrackOperation(string operationName, IReadOnlyDictionary<string, string> properties)
        {
            ThrowIfDisabled();
            return OperationTelemetryNullTracker.Create();
        }

        public IOperationTelemetryTracker TrackOperation(string operationName, IReadOnlyDictionary<string, string> properties, IReadOnlyDictionary<string, double> metrics)
        {
            ThrowIfDisabled();
            return OperationTelemetryNullTracker.Create();
        }

        public void TrackException(Exception exception)
        {
            ThrowIfDisabled();
        }

        public void TrackException(Exception exception, IReadOnlyDictionary<string, string> properties)
        {
            ThrowIfDisabled();
        }

        public void TrackException(Exception exception, IReadOnlyDictionary<string, string> properties, IReadOnlyDictionary<string, double> metrics)
        {
            ThrowIfDisabled();
        }
    }
}
