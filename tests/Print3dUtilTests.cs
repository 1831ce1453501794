/*
 * Drives the Print3dUtil command-line tool end to end. Each command runs by invoking its Main
 * through reflection with console output captured, against a print service either launched in this
 * process or started as a separate mono process. Tests register the simulated printer's driver and
 * a queue with the tool's add commands, then add jobs. They check the tool's text output and exit
 * code, the files a processed job writes, and job statuses watched through a Zendeno.Manager. Each
 * service has its own port, so two can run at once for the remote-queue tests.
 */
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Print3dService;
using Xunit;

namespace Print3d.Tests
{
    /// <summary>
    /// Print3dUtil's commands run in-process (Program.Main) against services started in-process with the simulated printer.
    /// </summary>
    public class Print3dUtilTests
    {
        private static readonly string Bin = Path.GetDirectoryName(new Uri(typeof(Configuration).Assembly.CodeBase).LocalPath);

        private static ServiceLauncher StartService(out int port)
        {
            port = DriverHost.Configuration.Service.GetFreePort();
            // Each launcher gets its own free ports and a fresh GUID-named temp storage folder;
            // the caller disposes the returned launcher to stop it.
            var launcher = new ServiceLauncher(new Configuration { ServicePort = port, FileTransferPort = DriverHost.Configuration.Service.GetFreePort(), StorageDirectory = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()), InstallationDirectory = Bin, FlushToDisk = false });
            launcher.Start();
            return launcher;
        }

        private static Process StartServiceProcess(int port, string storage)
        {
            // Standard input is redirected so the tests can stop the service by closing it and
            // waiting for the exit; standard output is redirected so the start can be awaited.
            var process = Process.Start(new ProcessStartInfo("mono", $"\"{Path.Combine(Bin, "Print3dService.exe")}\" -port {port} -storage \"{storage}\"") { UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true });
            process.StandardOutput.ReadLine(); // "... serves on port ...", once it serves
            return process;
        }

        private static string Run(int port, params string[] args) => Run(out _, port, args);

        private static string Run(out int exitCode, int port, params string[] args)
        {
            // Main is static and non-public, so it is found with these binding flags and called in
            // this process; no new process is started per command.
            var main = Assembly.Load("Print3dUtil").GetType("Print3dUtil.Program").GetMethod("Main", BindingFlags.Static | BindingFlags.NonPublic);
            var output = new StringWriter();
            var console = Console.Out;
            Console.SetOut(output);
            try
            {
                // Every command gets -localPort with the target port and -nologo after its own
                // arguments. For example, Run(port, "queues") calls Main with "queues",
                // "-localPort", the port and "-nologo". Main's int result becomes the exit code.
                exitCode = (int)main.Invoke(null, new object[] { args.Concat(new[] { "-localPort", port.ToString(), "-nologo" }).ToArray() });
            }
            finally
            {
                // Console.Out is restored in finally, so an exception from Main, which Invoke
                // rethrows wrapped, doesn't leave later output going to this writer.
                Console.SetOut(console);
            }
            return output.ToString();
        }

        private static string CreateInputFile()
        {
            // Each file is part.gcode in its own GUID-named temp folder, so an Output folder made
            // beside it can't clash with another test's.
            var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString(), "part.gcode");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // The prepared-file header and layer-count checks in the tests rely on these three
            // lines.
            File.WriteAllText(path, "G1 X1\nG1 X2\nG1 X3\n");
            return path;
        }

        // The queue "Q" of the simulated printer as Zendeno.Manager sees it, and an input file of 10 lines.
        private static Zendeno.Queue AddWatchedQueue(int port, out Zendeno.Manager manager, out string input)
        {
            // The driver is registered by its XML path and the queue then names it as "Simulated
            // Printer"; Single below requires Q to be this service's only queue.
            Run(port, "add", "-driver", Path.Combine(Bin, "SimulatedPrinter.xml"));
            Run(port, "add", "-queue", "Q", "-driver", "Simulated Printer");
            manager = new Zendeno.Manager("localhost", port);
            var queues = new Zendeno.QueueCollection(manager);
            queues.Refresh();
            input = CreateInputFile();
            // Overwrites the three lines CreateInputFile wrote, giving G1 X1 through G1 X10.
            File.WriteAllLines(input, Enumerable.Range(1, 10).Select(i => "G1 X" + i));
            return queues.Single();
        }

        [Fact]
        public void AdministersQueuesAndReportsUnknownOnes()
        {
            using (StartService(out var port))
            {
                Assert.Contains("successfully", Run(port, "add", "-driver", Path.Combine(Bin, "SimulatedPrinter.xml")));
                Assert.Contains("successfully", Run(port, "add", "-queue", "Q1", "-driver", "Simulated Printer"));
                Assert.Contains("Queue \"Q1\"", Run(port, "status"));
                Assert.Contains("Q1", Run(port, "queues"));

                // After the rename, the listing must show the new name and no longer the old one.
                Run(port, "change", "-queue", "Q1", "-name", "Q2", "-hidden");
                var queues = Run(port, "queues");
                Assert.Contains("Q2", queues);
                Assert.DoesNotContain("Q1", queues);

                Run(port, "remove", "-queue", "Q2");
                Assert.Contains("No print queues found.", Run(port, "queues"));

                // A command on the removed queue prints output starting with "ERROR: " and returns
                // a non-zero exit code.
                Assert.StartsWith("ERROR: ", Run(out var exitCode, port, "pause", "-queue", "Q2"));
                Assert.NotEqual(0, exitCode);
            }
        }

        [Fact]
        public void PrintsAndProcessesJobsWithTheirDetails()
        {
            using (StartService(out var port))
            {
                Run(port, "add", "-driver", Path.Combine(Bin, "SimulatedPrinter.xml"));
                Run(port, "add", "-queue", "Q", "-driver", "Simulated Printer");
                var input = CreateInputFile();

                // With -wait the command returns once the job has ended, and its output includes
                // the final status, here Completed, with exit code 0.
                Assert.Contains("Completed", Run(out var exitCode, port, "add", "-job", "P", "-queue", "Q", "-print", "-wait", input));
                Assert.Equal(0, exitCode);
                Assert.Contains("Printed: Printed upload", Run(port, "getDeviceStates", "-queue", "Q", "-job", "P"));
                var information = Run(port, "getPrintInformation", "-queue", "Q", "-job", "P");
                Assert.Contains("Complete: Yes", information);
                Assert.Contains("Printed layers: 4", information); // the prepared file: a header and the 3 lines
                Assert.Contains("PrintReport.txt", Run(port, "getPrintAttachments", "-queue", "Q", "-job", "P"));

                var output = Path.Combine(Path.GetDirectoryName(input), "Output");
                // A process-only job writes its prepared file, under the input's file name, into
                // the given output directory.
                Run(port, "add", "-job", "J", "-queue", "Q", "-process", "-outputDirectory", output, "-wait", input);
                Assert.StartsWith("; Prepared for the simulated printer: 3 lines", File.ReadAllText(Path.Combine(output, "part.gcode")));
            }
        }

        [Fact]
        public void JobsAddedAtOnceToOneQueueAllCompleteWithoutAnError()
        {
            using (StartService(out var port))
            {
                // completed is keyed by job name, so repeated Completed updates for one job count
                // once: Count reaches 4 only when A, B, C and D have all completed.
                var failed = new ConcurrentBag<string>();
                var completed = new ConcurrentDictionary<string, bool>();
                AddWatchedQueue(port, out var manager, out var input).JobUpdated += (sender, e) =>
                {
                    if (e.Job.Status.HasFlag(Zendeno.JobStatus.Failed))
                        failed.Add(e.Job.Name);
                    if (e.Job.Status.HasFlag(Zendeno.JobStatus.Completed))
                        completed[e.Job.Name] = true;
                };
                var output = Path.Combine(Path.GetDirectoryName(input), "Output");

                // Processing and uploads cross the prints on the driver host's link.
                foreach (var name in new[] { "A", "B", "C" })
                    Run(port, "add", "-job", name, "-queue", "Q", "-print", "-keepInQueue", input);
                Run(port, "add", "-job", "D", "-queue", "Q", "-process", "-keepInQueue", "-outputDirectory", output, input);

                // All four jobs get up to two minutes together, after which the output file and
                // the absence of failures are checked.
                Assert.True(SpinWait.SpinUntil(() => completed.Count == 4, TimeSpan.FromMinutes(2)));
                Assert.True(File.Exists(Path.Combine(output, "part.gcode")));
                Assert.Empty(failed);
                manager.Disconnect();
            }
        }

        [Fact]
        public void AJobWhoseDriverOperationFailsEndsInErrorAndTheServiceGoesOn()
        {
            using (StartService(out var port))
            {
                Run(port, "add", "-driver", Path.Combine(Bin, "SimulatedPrinter.xml"));
                Run(port, "add", "-queue", "Q", "-driver", "Simulated Printer");
                Run(port, "processors", "-queue", "Q"); // the driver is loaded
                var manager = new Zendeno.Manager("localhost", port);
                var queues = new Zendeno.QueueCollection(manager);
                queues.Refresh();
                // The simulated printer keeps uploads for this queue's device under the temp
                // folder; the device id comes through a Manager opened only for this lookup and
                // disconnected right after.
                var uploads = Path.Combine(Path.GetTempPath(), "Zendeno.SimulatedPrinter", queues.Single().Device.Id.ToString(), "Uploads");
                manager.Disconnect();

                // A file where the printer keeps its uploads: the driver's upload fails.
                Directory.Delete(uploads, true);
                // Replaces the uploads folder with an empty file of the same name; the test then
                // expects the job's error output to say something already exists.
                File.WriteAllText(uploads, "");
                try
                {
                    var output = Run(out var exitCode, port, "add", "-job", "E", "-queue", "Q", "-print", "-wait", CreateInputFile());
                    Assert.Contains("ERROR: ", output);
                    Assert.Contains("already exists", output);
                    Assert.NotEqual(0, exitCode);
                    // The status command still lists queue Q after the failed job, so the service
                    // kept running.
                    Assert.Contains("Queue \"Q\"", Run(port, "status"));
                }
                finally
                {
                    // Removes the file again, even when an assertion failed, so the path is free
                    // afterwards.
                    File.Delete(uploads);
                }
            }
        }

        [Fact]
        public void AJobAbortedWhileItPrintsDoesNotCompleteAndTheNextJobPrints()
        {
            // The service runs in its own process, as in use, with the thread pool its start sets up: the abort must reach the print within its 4 s.
            var port = DriverHost.Configuration.Service.GetFreePort();
            var service = StartServiceProcess(port, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            try
            {
                var statuses = new ConcurrentDictionary<string, Zendeno.JobStatus>();
                // Keeps only the latest status seen for each job name.
                AddWatchedQueue(port, out var manager, out var input).JobUpdated += (sender, e) => statuses[e.Job.Name] = e.Job.Status;

                Run(port, "add", "-job", "X", "-queue", "Q", "-print", "-keepInQueue", input);
                // Waits for X to report Printing, so the abort below hits a running print.
                Assert.True(SpinWait.SpinUntil(() => statuses.TryGetValue("X", out var status) && status.HasFlag(Zendeno.JobStatus.Printing), TimeSpan.FromMinutes(1)));
                Assert.Contains("successfully", Run(port, "pause", "-queue", "Q", "-job", "X", "-force"));

                // The next job prints once the aborted one has left the printer; the aborted one is held, not printed again.
                Assert.Contains("Completed", Run(port, "add", "-job", "N", "-queue", "Q", "-print", "-keepInQueue", "-wait", "60", input));
                // SpinUntil returning false means X did not report Printing again during the 8
                // seconds after N completed.
                Assert.False(SpinWait.SpinUntil(() => statuses["X"].HasFlag(Zendeno.JobStatus.Printing), TimeSpan.FromSeconds(8)));
                // The abort reached the print while it ran: the printer stopped before the last layer, and the job ends aborted, without an error.
                Assert.DoesNotContain("Printed upload", Run(port, "getDeviceStates", "-queue", "Q", "-job", "X"));
                Assert.True(statuses["X"].HasFlag(Zendeno.JobStatus.Paused));
                // Masks X's status down to the Printed, Completed and Failed flags; None means
                // none of them is set.
                Assert.Equal(Zendeno.JobStatus.None, statuses["X"] & (Zendeno.JobStatus.Printed | Zendeno.JobStatus.Completed | Zendeno.JobStatus.Failed));
                manager.Disconnect();
            }
            finally
            {
                // The finally stops the service process even when an assertion fails.
                service.StandardInput.Close();
                service.WaitForExit();
            }
        }

        [Fact]
        public void RemoteQueueJobsComeBackFinished()
        {
            using (StartService(out var remotePort))
            using (StartService(out var port))
            {
                Run(remotePort, "add", "-driver", Path.Combine(Bin, "SimulatedPrinter.xml"));
                Run(remotePort, "add", "-queue", "R", "-driver", "Simulated Printer");
                Run(port, "add", "-driver", Path.Combine(Bin, "SimulatedPrinter.xml"));
                // The local queue R is linked by host and port to the other service, which has its
                // own queue R and the driver.
                Assert.Contains("successfully", Run(port, "add", "-queue", "R", "-host", "localhost", "-port", remotePort.ToString()));
                var input = CreateInputFile();

                var output = Path.Combine(Path.GetDirectoryName(input), "Output");
                // For this remote process-only job the final status shows TransferedBack before
                // Completed, and the prepared file lands in the local output directory.
                Assert.Contains("TransferedBack, Completed", Run(port, "add", "-job", "J", "-queue", "R", "-process", "-outputDirectory", output, "-wait", input));
                Assert.StartsWith("; Prepared for the simulated printer: 3 lines", File.ReadAllText(Path.Combine(output, "part.gcode")));

                Assert.Contains("Completed", Run(port, "add", "-job", "P", "-queue", "R", "-print", "-wait", input));
                Assert.Contains("Printed: Printed upload", Run(port, "getDeviceStates", "-queue", "R", "-job", "P"));
                Assert.Contains("Printed layers: 4", Run(port, "getPrintInformation", "-queue", "R", "-job", "P"));
            }
        }

        [Fact]
        public void ServiceKeepsAnsweringWhileARemoteQueuesServiceIsDown()
        {
            int port = DriverHost.Configuration.Service.GetFreePort(), remotePort = DriverHost.Configuration.Service.GetFreePort();
            // The remote storage path is kept so the restarted remote service uses the same
            // folder.
            var remoteStorage = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            var service = StartServiceProcess(port, Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString()));
            var remote = StartServiceProcess(remotePort, remoteStorage);
            try
            {
                Run(remotePort, "add", "-driver", Path.Combine(Bin, "SimulatedPrinter.xml"));
                Run(remotePort, "add", "-queue", "R", "-driver", "Simulated Printer");
                Run(port, "add", "-driver", Path.Combine(Bin, "SimulatedPrinter.xml"));
                Run(port, "add", "-queue", "R", "-host", "localhost", "-port", remotePort.ToString());

                remote.StandardInput.Close();
                remote.WaitForExit();
                // WaitForStatus polls the local service's status command, which must keep
                // answering while the remote service is down, until the queue shows Disconnected.
                Assert.Contains("Queue \"R\"  at \"\" is Disconnected", WaitForStatus(port, "is Disconnected"));

                // Restarted on the same port and storage; remote is reassigned so the finally
                // stops the new process.
                remote = StartServiceProcess(remotePort, remoteStorage);
                Assert.Contains("Queue \"R\"  at \"\" is None", WaitForStatus(port, "is None"));
            }
            finally
            {
                // Stops the remote service first and then the local one by closing their input and
                // waiting for each to exit.
                foreach (var process in new[] { remote, service })
                {
                    process.StandardInput.Close();
                    process.WaitForExit();
                }
            }
        }

        /// <summary>
        /// Runs status once, then up to 120 more times one second apart until the output contains
        /// expected. It returns the last output either way, so a timeout shows as the caller's
        /// Contains failing with that output.
        /// </summary>
        private static string WaitForStatus(int port, string expected)
        {
            var status = Run(port, "status");
            for (var i = 0; i < 120 && !status.Contains(expected); i++)
            {
                Thread.Sleep(1000);
                status = Run(port, "status");
            }
            return status;
        }
    }
}
