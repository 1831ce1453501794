using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Print3dUtil
{
    /// <summary>
    /// Represents a Util command-line.
    /// </summary>
    internal sealed class CommandLine
    {
        /// <summary>
        /// Gets the command to be executed.
        /// </summary>
        public Command Command { get; private set; }

        /// <summary>
        /// Gets the device name or device GUID.
        /// </summary>
        public String Device { get; private set; }

        /// <summary>
        /// Gets the names of processor drivers.
        /// </summary>
        public IEnumerable<String> Drivers { get; private set; }

        /// <summary>
        /// Gets the queue name or queue GUID.
        /// </summary>
        public String Queue { get; private set; }

        /// <summary>
        /// Gets the hostname of the remote server.
        /// </summary>
        public String Host { get; private set; }

        /// <summary>
        /// Gets the port number of the remote port.
        /// </summary>
        public Int32? Port { get; private set; }

        /// <summary>
        /// Gets the brand and model of the printer that has to be configured.
        /// </summary>
        public String Model { get; private set; }

        /// <summary>
        /// Gets the local manager's host name.
        /// </summary>
        public String LocalHost { get; private set; }

        /// <summary>
        /// Gets the local manager's port number.
        /// </summary>
        public Int32? LocalPort { get; private set; }

        /// <summary>
        /// Gets the job name or GUID.
        /// </summary>
        public String Job { get; private set; }

        /// <summary>
        /// Gets the paths of the files which should be preprocessed.
        /// </summary>
        public List<String> ProcessFiles { get; private set; }

        /// <summary>
        /// Gets a value indicating whether files processing should be
        /// forced on this machine.
        /// </summary>
        public Boolean ProcessLocally { get; private set; }

        /// <summary>
        /// Gets the device GUIDs of the processors.
        /// </summary>
        public Guid[] Processors { get; private set; }

        /// <summary>
        /// Gets the file paths to be printed.
        /// </summary>
        public List<String> PrintFiles { get; private set; }

        /// <summary>
        /// Gets a value indicating whether recursive file search should be performed.
        /// </summary>
        public Boolean Recursive { get; private set; }

        /// <summary>
        /// Gets the prints attachments output directory path.
        /// </summary>
        public String OutputDirectory { get; private set; }

        /// <summary>
        /// Gets the object name.
        /// </summary>
        public String Name { get; private set; }

        /// <summary>
        /// Gets the queue location.
        /// </summary>
        public String Location { get; private set; }

        /// <summary>
        /// Gets the objct description, comment.
        /// </summary>
        public String Comment { get; private set; }

        /// <summary>
        /// Gets a value indicating whether an existt job descriptor
        /// should be overwritten.
        /// </summary>
        public Boolean Overwrite { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a job descriptor is the
        /// Transit Queue's copy and thus should be kept in the queue
        /// upon completion.
        /// </summary>
        public Boolean KeepInQueue { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the queue should be paused.
        /// </summary>
        public Boolean Paused { get; private set; }

        /// <summary>
        /// Gets the queue or job priority.
        /// </summary>
        public Int32? Priority { get; private set; }

        /// <summary>
        /// Gets a value indicating whether we should wait for
        /// a job or a print to be completed.
        /// </summary>
        public Boolean Wait { get; private set; }

        /// <summary>
        /// Gets the maximum amount of time to wait for the job or print completion.
        /// </summary>
        public TimeSpan? WaitTimeout { get; private set; }

        /// <summary>
        /// Gets a value indicating whether debug information output allowed.
        /// </summary>
        public Boolean Verbose { get; private set; }

        /// <summary>
        /// Gets a value indicating whether a queue or a job should be transient.
        /// </summary>
        public Boolean Transient { get; private set; }

        /// <summary>
        /// Gets a value indicating whether an object removal should be forced.
        /// </summary>
        public Boolean Force { get; private set; }

        /// <summary>
        /// Gets a value indicating whether hidden objects should be taken into account.
        /// </summary>
        public Boolean Hidden { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the printer configurator
        /// service configuration should be presented.
        /// </summary>
        public Boolean Configure { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the app logo should be suppressed.
        /// </summary>
        public Boolean NoLogo { get; private set; }

        /// <summary>
        /// Gets the log file path.
        /// </summary>
        public String Log { get; private set; }

        /// <summary>
        /// Gets the single argument.
        /// </summary>
        public String SingleArgument { get; private set; }

        /// <summary>
        /// Create an instance of <see cref="CommandLine"/>.
        /// </summary>
        /// <param name="args">The command-line arguments.</param>
        public CommandLine(String[] args)
        {
            // With no arguments nothing is parsed and every property keeps its default value,
            // including Command.
            if (args.Length != 0)
            {
                // The first argument is always the command. Everything after it is treated as an
                // option, a file or the single argument.
                this.ParseCommand(args[0]);

                if (args.Length > 1)
                {
                    this.ParseOptions(
                        args.Skip(1).
                        ToArray());
                }

                // This runs after the options are parsed, because SingleArgument is only set in
                // ParseOptions.
                if (CommandLine.IsSingleArgumentRequired(this.Command) &&
                    this.SingleArgument == null)
                {
                    throw new InvalidOperationException(
                        "This command requires an argument to be specified.");
                }
            }
        }

        /// <summary>
        /// Parse the command.
        /// </summary>
        /// <param name="arg">The argument.</param>
        private void ParseCommand(String arg)
        {
            // Command names are compared ordinally and ignoring case, so "ADDPRINTER" matches
            // "addPrinter". Only help has an option-style spelling as well; every other command
            // must be given bare.
            if (arg == "?" ||
                Zendeno.CommandLine.MatchParameter(arg, "?"))
            {
                this.Command = Command.Help;
                return;
            }
            else if (String.Compare(
                arg,
                "add",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.Add;
                return;
            }
            else if (String.Compare(
                arg,
                "addPrinter",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.AddPrinter;
                return;
            }
            else if (String.Compare(
                arg,
                "assignDriver",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.AssignDriver;
                return;
            }
            else if (String.Compare(
                arg,
                "change",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.Change;
                return;
            }
            else if (String.Compare(
                arg,
                "devices",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.ListDevices;
                return;
            }
            else if (String.Compare(
                arg,
                "disableDriver",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.DisableDriver;
                return;
            }
            else if (String.Compare(
                arg,
                "drivers",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.ListDrivers;
                return;
            }
            else if (String.Compare(
                arg,
                "enableDriver",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.EnableDriver;
                return;
            }
            else if (String.Compare(
                arg,
                "getAccess",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.GetAccess;
                return;
            }
            else if (String.Compare(
                arg,
                "getDeviceStates",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.GetDeviceStates;
                return;
            }
            else if (String.Compare(
                arg,
                "getPrintAttachments",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.GetPrintAttachments;
                return;
            }
            else if (String.Compare(
                arg,
                "getPrintInformation",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.GetPrintInformation;
                return;
            }
            else if (String.Compare(
                arg,
                "help",
                StringComparison.OrdinalIgnoreCase) == 0 ||
                Zendeno.CommandLine.MatchParameter(arg, "help"))
            {
                this.Command = Command.Help;
                return;
            }
            else if (String.Compare(
                arg,
                "listProperties",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.ListProperties;
                return;
            }
            else if (String.Compare(
                arg,
                "monitor",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.Monitor;
                return;
            }
            else if (String.Compare(
                arg,
                "openQueues",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.OpenQueues;
                return;
            }
            else if (String.Compare(
                arg,
                "pause",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.Pause;
                return;
            }
            else if (String.Compare(
                arg,
                "peekPrintAttachments",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.PeekPrintAttachments;
                return;
            }
            else if (String.Compare(
                arg,
                "peekPrintInformation",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.PeekPrintInformation;
                return;
            }
            else if (String.Compare(
                arg,
                "processors",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.ListProcessors;
                return;
            }
            else if (String.Compare(
                arg,
                "processRequest",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.ProcessRequest;
                return;
            }
            else if (String.Compare(
                arg,
                "purge",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.Purge;
                return;
            }
            else if (String.Compare(
                arg,
                "remove",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.Remove;
                return;
            }
            else if (String.Compare(
                arg,
                "restartDriver",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.RestartDriver;
                return;
            }
            else if (String.Compare(
                arg,
                "resume",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.Resume;
                return;
            }
            else if (String.Compare(
                arg,
                "queues",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.ListQueues;
                return;
            }
            else if (String.Compare(
                arg,
                "showJobSD",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.ShowJobSD;
                return;
            }
            else if (String.Compare(
                arg,
                "showQueueSD",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.ShowQueueSD;
                return;
            }
            else if (String.Compare(
                arg,
                "showServerSD",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.ShowServerSD;
                return;
            }
            else if (String.Compare(
                arg,
                "startDriver",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.StartDriver;
                return;
            }
            else if (String.Compare(
                arg,
                "status",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.Status;
                return;
            }
            else if (String.Compare(arg,
                "stopDriver",
                StringComparison.OrdinalIgnoreCase) == 0)
            {
                this.Command = Command.StopDriver;
                return;
            }

            // Any unrecognised first argument stops parsing here, before any option is read.
            throw new Exception(
                String.Format(
                    CultureInfo.CurrentCulture,
                    "Unknown command \"{0}\".",
                    arg));
        }

        /// <summary>
        /// Parses command-line options.
        /// </summary>
        /// <param name="args">The optional command-line arguments.</param>
        private void ParseOptions(String[] args)
        {
            // Each valued option takes the next argument through args[x = x + 1], which skips it
            // on the next pass. If such an option is the last argument, the index goes past the
            // end and IndexOutOfRangeException is thrown. Option names are tested before the file
            // lists, so after -print or -process any argument that matches an option is still
            // treated as an option, never as a file.
            for (var x = 0; x < args.Length; x = (x + 1))
            {
                if (Zendeno.CommandLine.MatchParameter(args[x], "comment") ||
                    Zendeno.CommandLine.MatchParameter(args[x], "description"))
                {
                    // comment and description are aliases for the same property. A later
                    // occurrence replaces an earlier one, as for every valued option.
                    this.Comment = args[x = x + 1];
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "configure"))
                {
                    this.Configure = true;
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "device"))
                {
                    this.Device = args[x = x + 1];
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "driver"))
                {
                    // Names are split on ';' and empty entries are dropped, so "a;;b" gives [a,
                    // b]. A value of ";" gives an empty list, not null, so DriverSpecified is true
                    // with zero drivers.
                    this.Drivers =
                        args[x = x + 1].Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).
                        ToImmutableArray();
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "force"))
                {
                    this.Force = true;
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "hidden"))
                {
                    this.Hidden = true;
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "host"))
                {
                    this.Host = args[x = x + 1];
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "job"))
                {
                    this.Job = args[x = x + 1];
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "keepInQueue"))
                {
                    this.KeepInQueue = true;
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "localHost"))
                {
                    this.LocalHost = args[x = x + 1];
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "localPort"))
                {
                    // Parsed with the invariant culture. A non-numeric value throws
                    // FormatException, and a value outside Int32 throws OverflowException. No port
                    // range is enforced here.
                    this.LocalPort = Int32.Parse(
                        args[x = x + 1],
                        CultureInfo.InvariantCulture);
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "location"))
                {
                    this.Location = args[x = x + 1];
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "log"))
                {
                    this.Log = args[x = x + 1];
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "model"))
                {
                    this.Model = args[x = x + 1];
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "name"))
                {
                    this.Name = args[x = x + 1];
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "nologo"))
                {
                    this.NoLogo = true;
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "priority"))
                {
                    this.Priority = Int32.Parse(
                        args[x = x + 1],
                        CultureInfo.InvariantCulture);
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "queue"))
                {
                    this.Queue = args[x = x + 1];
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "outputDirectory"))
                {
                    // Resolved against the current directory at parse time, so a later directory
                    // change does not move the output.
                    this.OutputDirectory = Path.GetFullPath(args[x = x + 1]);
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "overwrite"))
                {
                    this.Overwrite = true;
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "paused"))
                {
                    this.Paused = true;
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "port"))
                {
                    this.Port = Int32.Parse(
                        args[x = x + 1],
                        CultureInfo.InvariantCulture);
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "preprocess"))
                {
                    // The old option is rejected outright rather than ignored.
                    throw new NotSupportedException(
                        "Use /process command instead.");
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "print"))
                {
                    // -print and -process exclude each other, and each may appear only once. The
                    // files that follow are collected into whichever list was created.
                    if (this.ProcessFiles != null)
                    {
                        throw new Exception(
                            "Specify files that will be either processed or printed.");
                    }
                    else if (this.PrintFiles != null)
                    {
                        throw new InvalidOperationException(
                            "-print option may only appear once.");
                    }

                    this.PrintFiles = new List<String>();

                    IEnumerable<Guid> processorGuids;
                    // An optional processor GUID list may follow directly. It is consumed only
                    // when its first entry parses as a GUID. For example, "-print g1;g2 a.stl"
                    // gives two processors and one file, while "-print a.stl" consumes nothing,
                    // and a.stl becomes the first file.
                    if (x + 1 < args.Length &&
                        CommandLine.TryParseGuidList(
                            args[x + 1],
                            out processorGuids))
                    {
                        this.Processors = processorGuids.ToArray();
                        x = x + 1;
                    }
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "process"))
                {
                    if (this.ProcessFiles != null)
                    {
                        throw new Exception(
                        "-process option may only appear once.");
                    }
                    else if (this.PrintFiles != null)
                    {
                        throw new Exception(
                            "Specify files that will be either processed or printed.");
                    }

                    this.ProcessFiles = new List<String>();

                    IEnumerable<Guid> processorGuids;
                    // Same optional GUID list as for -print. Both options store it in the shared
                    // Processors property.
                    if (x + 1 < args.Length &&
                        CommandLine.TryParseGuidList(
                            args[x + 1],
                            out processorGuids))
                    {
                        this.Processors = processorGuids.ToArray();
                        x = x + 1;
                    }

                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "processLocally"))
                {
                    this.ProcessLocally = true;
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "recursive"))
                {
                    this.Recursive = true;
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "transient"))
                {
                    this.Transient = true;
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "verbose"))
                {
                    this.Verbose = true;
                }
                else if (Zendeno.CommandLine.MatchParameter(args[x], "wait"))
                {
                    this.Wait = true;

                    // The timeout after -wait is optional and is parsed with the invariant
                    // culture. "00:05:00" means five minutes, and a bare "5" parses as five days.
                    // An argument that does not parse is left for the next pass. One that does
                    // parse is consumed, even if it was meant as a file.
                    if (x + 1 < args.Length)
                    {
                        TimeSpan waitTimeout;
                        if (TimeSpan.TryParse(
                            args[x + 1],
                            CultureInfo.InvariantCulture,
                            out waitTimeout))
                        {
                            // Zero is accepted; only negative values are rejected.
                            if (waitTimeout < TimeSpan.Zero)
                            {
                                throw new Exception(
                                    "A negative wait timeout specified.");
                            }

                            this.WaitTimeout = waitTimeout;
                            x = (x + 1);
                        }
                    }
                }
                else if (this.ProcessFiles != null)
                {
                    // Paths are made absolute at parse time, and duplicates are kept.
                    this.ProcessFiles.Add(Path.GetFullPath(args[x]));
                }
                else if (this.PrintFiles != null)
                {
                    this.PrintFiles.Add(Path.GetFullPath(args[x]));
                }
                else if (CommandLine.IsSingleArgumentAllowed(this.Command))
                {
                    // A second positional argument is rejected instead of replacing the first.
                    if (this.SingleArgument != null)
                    {
                        throw new InvalidOperationException(
                            "Only one argument is allowed for this command.");
                    }

                    this.SingleArgument = args[x];
                }
                else
                {
                    Zendeno.CommandLine.ThrowBadArgument(args[x]);
                }
            }
        }

        /// <summary>
        /// Try parsing a GUID list.
        /// </summary>
        /// <param name="text">The' text.</param>
        /// <param name="result">The resulting list.</param>
        /// <returns>
        /// <b>true</b> if the parsing operation is successful.
        /// <b>false</b> otherwise.
        /// </returns>
        private static Boolean TryParseGuidList(
            String text,
            out IEnumerable<Guid> result)
        {
            // Entries may be separated by ';' or ','. Empty entries are dropped, so an empty or
            // separator-only text yields no parts and returns false.
            var parts = text.Split(new[] { ';', ',' },
                StringSplitOptions.RemoveEmptyEntries);

            var guids = new List<Guid>();

            foreach (var part in parts)
            {
                Guid guid;

                // Force first value to be GUID as ambiquity may arise otherwise
                if (!guids.Any())
                {
                    if (!Guid.TryParse(
                        part,
                        out guid))
                    {
                        // Leaving on the first entry makes the whole text count as "not a GUID
                        // list", so the caller can treat it as an ordinary argument.
                        break;
                    }
                }
                else
                {
                    // Later entries use Parse, which throws FormatException. So "g1;notes.txt"
                    // fails the whole command line instead of falling back to a file name.
                    guid = Guid.Parse(part);
                }

                guids.Add(guid);
            }

            if (guids.Any())
            {
                result = guids;
                return true;
            }
            else
            {
                result = null;
                return false;
            }
        }

        /// <summary>
        /// Gets a value indicating whether a single argument without a modifier
        /// is allowed for the specified command.
        /// </summary>
        /// <param name="command">The command to be tested.</param>
        /// <returns>
        /// <b>true</b> if one argument without a modifier is allowed.
        /// <b>false</b> otherwise.
        /// </returns>
        private static Boolean IsSingleArgumentAllowed(
            Command command)
        {
            switch (command)
            {
                // ProcessRequest accepts a positional argument but, unlike the SD commands below,
                // does not require one.
                case Command.ProcessRequest:
                case Command.ShowJobSD:
                case Command.ShowQueueSD:
                case Command.ShowServerSD:
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets a value indicating whether a single argument without a modifier
        /// is required for the specified command.
        /// </summary>
        /// <param name="command">The command to be tested.</param>
        /// <returns>
        /// <b>true</b> if one argument without a modifier is required.
        /// <b>false</b> otherwise.
        /// </returns>
        private static Boolean IsSingleArgumentRequired(
            Command command)
        {
            switch (command)
            {
                // Keep this set within the one in IsSingleArgumentAllowed. A command that required
                // an argument but did not allow one would always fail.
                case Command.ShowJobSD:
                case Command.ShowQueueSD:
                case Command.ShowServerSD:
                    return true;
            }

            return false;
        }
    }
}
