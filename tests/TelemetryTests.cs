/*
 * Checks the telemetry factory's unconfigured default and the censor initializer, calling each
 * through its public interface without sending any telemetry.
 */
using System;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Zendeno.Telemetry;
using Xunit;

namespace Print3d.Tests
{
    public class TelemetryTests
    {
        [Fact]
        public void StaysDisabledUnlessConfigured()
        {
            ITelemetryService telemetry = TelemetryFactory.CreateService("Tests");

            // Without configuration the service is disabled, and any use of its tracker throws
            // InvalidOperationException.
            Assert.False(telemetry.IsEnabled);
            Assert.Throws<InvalidOperationException>(() => telemetry.Tracker.TrackEvent("Nothing"));
        }

        [Fact]
        public void CensorInitializerGivesTelemetryWithoutRoleTheFirstContext()
        {
            ITelemetryInitializer initializer = new CensorInitializer();
            var first = new EventTelemetry();
            first.Context.Cloud.RoleName = "BPS";
            first.Context.Cloud.RoleInstance = "Device";
            first.Context.Component.Version = "1.2";
            var later = new EventTelemetry();

            // Order matters here: the first item carries role name, instance and version. A later
            // item with none of these is given the first item's values.
            initializer.Initialize(first);
            initializer.Initialize(later);

            Assert.Equal("BPS", later.Context.Cloud.RoleName);
            Assert.Equal("Device", later.Context.Cloud.RoleInstance);
            Assert.Equal("1.2", later.Context.Component.Version);
        }
    }
}
