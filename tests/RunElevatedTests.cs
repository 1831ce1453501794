/*
 * Tests the RunElevated tool and ElevationHelper. One test runs the executable under mono with a
 * shell command and checks that its arguments and exit code pass through intact. The others run a
 * static delegate through ExecuteElevated and check that its result, progress reports and
 * exception come back from another process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Nordeno;
using Xunit;

namespace Print3d.Tests
{
    public class RunElevatedTests
    {
        /// <summary>
        /// Records every progress value in order, so the test can compare the list with what the
        /// delegate reported.
        /// </summary>
        private sealed class Recorder : List<object>, IProgress<object>
        {
            public void Report(object value) => Add(value);
        }

        private static object Double(object data, IProgress<object> progress)
        {
            progress.Report("doubling");
            // Returns the doubled input together with the id of the process it ran in.
            return new[] { (int)data * 2, Process.GetCurrentProcess().Id };
        }

        private static object Fail(object data, IProgress<object> progress) => throw new InvalidOperationException((string)data);

        [Fact]
        public void RunsACommandWithItsArgumentsAndExitCode()
        {
            string runElevated = Path.Combine(Path.GetDirectoryName(new Uri(typeof(ElevationHelper).Assembly.CodeBase).LocalPath), "RunElevated.exe");
            // sh -c "exit $#" with sh as $0 exits with the count of the remaining arguments: "one
            // two", three and four make 3, which holds only if the quoted argument stays whole.
            using (var p = Process.Start(new ProcessStartInfo("mono", $"\"{runElevated}\" /bin/sh -c \"exit $#\" sh \"one two\" three four") { UseShellExecute = false }))
            {
                p.WaitForExit();
                Assert.Equal(3, p.ExitCode);
            }
        }

        [Fact]
        public void RunsADelegateInRunElevatedAndReturnsResultAndProgress()
        {
            var progress = new Recorder();
            var result = (int[])ElevationHelper.ExecuteElevated(Double, 21, progress);
            Assert.Equal(42, result[0]);
            // A different process id shows the delegate did not run in the test process.
            Assert.NotEqual(Process.GetCurrentProcess().Id, result[1]);
            Assert.Equal(new object[] { "doubling" }, progress);
        }

        [Fact]
        public void BringsBackAnExceptionFromInside()
        {
            // No progress is given here; the exception's type and message must arrive unchanged.
            var e = Assert.Throws<InvalidOperationException>(() => ElevationHelper.ExecuteElevated(Fail, "no rights", null));
            Assert.Equal("no rights", e.Message);
        }
    }
}
