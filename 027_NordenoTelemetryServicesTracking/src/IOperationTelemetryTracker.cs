/*
 * A running operation: callers set properties, metrics and Success, then dispose it to end it.
 */
using System;
using System.Collections.Generic;

namespace Nordeno.TelemetryServices.Tracking
{
    public interface IOperationTelemetryTracker : IDisposable
    {
        IDictionary<string, string> Properties { get; }

        IDictionary<string, double> Metrics { get; }

        bool? Success { get; set; }
    }
}
