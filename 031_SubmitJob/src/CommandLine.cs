/*
 * Turns the process arguments into read-only settings for the job-submission window. Parse walks
 * the array once: each recognized option either sets a flag or consumes the next element as its
 * value, and any remaining non-option element is collected as an input file. The owner option
 * resolves a process id into that process's main window handle and, when one exists, its telemetry
 * session id. A repeated option overwrites the value set by its earlier occurrence.
 */
using Nordeno.TelemetryServices.Tracking;
using Zendeno;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using Process = System.Diagnostics.Process;
using System.Globalization;

namespace SubmitJob
{
    public sealed class CommandLine
    {
        public string Title { get; private set; }

        /// <summary>
        /// Stays null when no file arguments were given; the list is only created when the first
        /// positional argument is met.
        /// </summary>
        public List<string> Files { get; private set; }

        public string JobName { get; private set; }

        /// <summary>
        /// Guid.Empty when the queue option is absent.
        /// </summary>
        public Guid QueueId { get; private set; }

        public bool ExitOnSubmit { get; private set; }

        public string OutputDirectory { get; private set; }

        public IntPtr OwnerWindowHandle { get; private set; }

        public string TelemetrySessionId { get; private set; }

        public string IOServiceId { get; private set; }

        public void Parse(string[] args)
        {
            for (var i = 0; i < args.Length; ++i)
            {
                if (Zendeno.CommandLine.MatchParameter(args[i], "exitOnSubmit"))
                {
                    ExitOnSubmit = true;
                }
                else if (Zendeno.CommandLine.MatchParameter(args[i], "ioService"))
                {
                    // Value-taking options advance i past their value, so the loop does not
                    // revisit it; such an option given last, with no value after it, makes
                    // args[++i] run past the end and throw IndexOutOfRangeException.
                    IOServiceId = args[++i];
                }
                else if (Zendeno.CommandLine.MatchParameter(args[i], "job"))
                {
                    JobName = args[++i];
                }
                else if (Zendeno.CommandLine.MatchParameter(args[i], "output"))
                {
                    OutputDirectory = args[++i];
                }
                else if (Zendeno.CommandLine.MatchParameter(args[i], "owner"))
                {
                    // The value must be a process id in invariant-culture digits; a non-numeric
                    // value throws FormatException, and GetProcessById throws ArgumentException
                    // when no process has that id.
                    var pid = Int32.Parse(args[++i], CultureInfo.InvariantCulture);
                    // The Process object is disposed once the handle is read; MainWindowHandle is
                    // IntPtr.Zero for a process without a main window.
                    using (var owner = Process.GetProcessById(pid))
                    {
                        OwnerWindowHandle = owner.MainWindowHandle;
                    }

                    // TelemetrySessionId stays null when the owner has no session.
                    if (ApplicationTelemetryTracker.TryGetProcessSessionId(pid, out string sessionId))
                    {
                        TelemetrySessionId = sessionId;
                    }
                }
                else if (Zendeno.CommandLine.MatchParameter(args[i], "queue"))
                {
                    QueueId = Guid.Parse(args[++i]);
                }
                else if (Zendeno.CommandLine.MatchParameter(args[i], "title"))
                {
                    Title = args[++i];
                }
                else if (!Zendeno.CommandLine.IsParameter(args[i]))
                {
                    if (null == Files)
                    {
                        Files = new List<string>();
                    }

                    Files.Add(args[i]);
                }
            }
        }
    }
}
