/*
 * Declares how callers record page views, traces, custom events, exceptions and timed operations,
 * and how they read the device, session and user identifiers attached to that data. Most calls
 * have overloads that add string properties and numeric metrics.
 */
using System;
using System.Collections.Generic;

using Nordeno.TelemetryServices.Tracking;

namespace Nordeno.TelemetryServices.Tracking
{
    public interface IApplicationTelemetryTracker
    {
        string DeviceId { get; }

        string SessionId { get; }

        string UserId { get; }

        void Flush();

        void TrackEnvironmentInformation();

        void TrackPageView(string pageName);
        void TrackPageView(string pageName, IReadOnlyDictionary<string, string> properties);
        void TrackPageView(string pageName, IReadOnlyDictionary<string, string> properties, IReadOnlyDictionary<string, double> metrics);

        void TrackTrace(string message);
        void TrackTrace(SeverityLevel severity, string message);
        void TrackTrace(SeverityLevel severity, string message, IReadOnlyDictionary<string, string> properties);

        void TrackEvent(string name);
        void TrackEvent(string name, IReadOnlyDictionary<string, string> properties);
        void TrackEvent(string name, IReadOnlyDictionary<string, string> properties, IReadOnlyDictionary<string, double> metrics);

        /// <summary>
        /// Only the name-only form is part of the contract; the caller fills the returned operation
        /// and disposes it to end it.
        /// </summary>
        IOperationTelemetryTracker TrackOperation(string operationName);

        void TrackException(Exception exception);
        void TrackException(Exception exception, IReadOnlyDictionary<string, string> properties);
        void TrackException(Exception exception, IReadOnlyDictionary<string, string> properties, IReadOnlyDictionary<string, double> metrics);
    }
}
