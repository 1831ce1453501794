/*
 * Turns an ExecutionContext into command-line arguments with ToArguments, reads them back with
 * FromArguments and checks that the fields survive. The test covers a log path with a space and
 * combined log destination flags, and checks that an unknown switch is rejected with
 * ArgumentException.
 */
using System;
using Xunit;
using Zendeno;

namespace Print3d.Tests
{
    public class ExecutionContextTests
    {
        [Fact]
        public void ArgumentsRoundTrip()
        {
            var context = new DriverHost.ExecutionContext
            {
                Monitor = true,
                HostId = Guid.NewGuid(),
                DeviceId = Guid.NewGuid(),
                DeviceModelId = Guid.NewGuid(),
                ApiVersion = "1.5",
                LogPath = "/tmp/driver host.log",
                LogMutexName = "DriverHostLog",
                LogDestinations = LogDestinations.File | LogDestinations.Console,
                LogFlushToDisk = true,
                CultureName = "de-DE",
            };

            var parsed = DriverHost.ExecutionContext.FromArguments(context.ToArguments());

            // Comparing ToString covers every field that ToString prints; the asserts after it
            // name the fields that need exact checks.
            Assert.Equal(context.ToString(), parsed.ToString());
            Assert.True(parsed.Monitor);
            Assert.Equal(context.DeviceId, parsed.DeviceId);
            Assert.Equal("/tmp/driver host.log", parsed.LogPath);
            Assert.Equal(context.LogDestinations, parsed.LogDestinations);
            Assert.Throws<ArgumentException>(() => DriverHost.ExecutionContext.FromArguments(new[] { "-unknown" }));
        }
    }
}
