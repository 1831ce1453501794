/*
 * Wraps an Application Insights operation holder for a request, so reads and writes of properties,
 * metrics and Success go straight to its RequestTelemetry, and disposing ends the operation once.
 */
using System.Collections.Generic;

using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Nordeno.TelemetryServices.Tracking
{
    internal sealed class OperationTelemetryTracker : IOperationTelemetryTracker
    {
        private IOperationHolder<RequestTelemetry> _data;

        internal OperationTelemetryTracker(IOperationHolder<RequestTelemetry> data)
        {
            _data = data;
        }

        public void Dispose()
        {
            // Clearing the field makes repeated Dispose calls harmless; afterwards the other
            // members must not be used because _data is null.
            if (_data != null)
            {
                _data.Dispose();
                _data = null;
            }
        }

        public IDictionary<string, string> Properties => _data.Telemetry.Properties;

        public IDictionary<string, double> Metrics => _data.Telemetry.Metrics;

        public bool? Success
        {
            get => _data.Telemetry.Success;
            set => _data.Telemetry.Success = value;
        }
    }
}
