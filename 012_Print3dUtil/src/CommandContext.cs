using System;
using System.IO;
using System.Text;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;

using Nordeno.BuildProcessor.Client;
using Print3dService;

namespace Print3dUtil
{
    /// <summary>
    /// Represents a context for command executions.
    /// </summary>
    internal sealed class CommandContext : IDisposable
    {
        /// <summary>
        /// The managers, queue, job, drivers and log are all created on first use and then kept for
        /// the lifetime of the context. Dispose releases only the ones that were actually created.
        /// </summary>
        private readonly CommandLine _commandLine;
        private readonly Object _displayLock = new Object();
        private Zendeno.Manager _localManager;
        private Zendeno.Manager _remoteManager;
        private Lazy<Configurator> _localConfigurator;
        private Zendeno.Queue _queue;
        private Zendeno.Job _job;
        private IEnumerable<Zendeno.Driver> _drivers;
        private StreamWriter _log;

        /// <summary>
        /// Create an instance of <see cref="CommandContext"/>.
        /// </summary>
        /// <param name="commandLine">The command-line.</param>
        public CommandContext(
            CommandLine commandLine)
        {
            this._commandLine = commandLine;

            // Lazy defers connecting to the configurator service until LocalConfigurator is first
            // read. With the default Lazy mode, a factory exception is cached and rethrown on
            // every later read.
            this._localConfigurator = new Lazy<Configurator>(
                () => CommandContext.CreateConfigurator(commandLine));
        }

        /// <summary>
        /// Terminate this instance of <see cref="CommandContext"/>.
        /// </summary>
        public void Dispose()
        {
            // Disconnects only the managers that a getter created. If no manager was ever created,
            // Dispose does nothing beyond closing the log.
            if (this._localManager != null)
            {
                this._localManager.Disconnect();
            }

            if (this._remoteManager != null)
            {
                this._remoteManager.Disconnect();
            }

            if (this._log != null)
            {
                this._log.Dispose();
                // Cleared so that a repeated Dispose skips the already disposed writer.
                this._log = null;
            }
        }

        /// <summary>
        /// Initialize log file.
        /// </summary>
        private void InitializeLog()
        {
            // The log file is opened on the first write rather than in the constructor, so a run
            // that writes nothing creates no file. Passing false truncates any existing file. The
            // encoding writes a UTF-8 byte order mark and throws on invalid characters instead of
            // replacing them. The caller holds _displayLock, so only one writer is ever created.
            if (this._log == null && this._commandLine.Log != null)
            {
                this._log = new StreamWriter(
                    this._commandLine.Log,
                    false,
                    new UTF8Encoding(
                        true,
                        true));
            }
        }

        /// <summary>
        /// Write specified text to standard output.
        /// </summary>
        /// <param name="text">The text to be written to standard output.</param>
        public void Write(
            String text)
        {
            // The lock keeps each text whole in both the log and the console, and keeps the two
            // outputs in the same order when several threads write. Flushing after every write
            // keeps the log complete up to the last message, even if the process ends abruptly.
            lock (this._displayLock)
            {
                this.InitializeLog();

                if (this._log != null)
                {
                    this._log.Write(text);
                    this._log.Flush();
                }

                Console.Write(text);
            }
        }

        /// <summary>
        /// Write specified text followed by end-of-line marker to
        /// standard output.
        /// </summary>
        /// <param name="text">The text to be written to standard output.</param>
        public void WriteLine(
            String text)
        {
            // Same locking and flushing rules as Write.
            lock (this._displayLock)
            {
                this.InitializeLog();

                if (this._log != null)
                {
                    this._log.WriteLine(text);
                    this._log.Flush();
                }

                Console.WriteLine(text);
            }
        }

        /// <summary>
        /// Create and connect manager to the specified host.
        /// </summary>
        /// <param name="commandLine">The command-line.</param>
        /// <returns>The manager object.</returns>
        private static Zendeno.Manager ConnectToRemoteManager(
            CommandLine commandLine)
        {
            // A host is required only when the remote manager is actually used.
            if (commandLine.Host == null)
            {
                throw new ArgumentException(
                    "Missed host name.");
            }

            // When no port is given, the remote manager uses 45118, the same default as the local
            // manager and the configurator.
            return new Zendeno.Manager(
                commandLine.Host,
                commandLine.Port.HasValue ?
                    commandLine.Port.Value :
                    45118);
        }

        /// <summary>
        /// Create and connect configurator to the local configurator service.
        /// </summary>
        /// <param name="commandLine">The command-line.</param>
        /// <returns>The configurator.</returns>
        private static Configurator CreateConfigurator(
            CommandLine commandLine)
        {
            // Uses the same host and port defaults as ConnectToLocalManager, so without options
            // both talk to the same endpoint.
            return new Configurator(
                commandLine.LocalHost != null ?
                    commandLine.LocalHost :
                    "localhost",
                commandLine.LocalPort.HasValue ?
                    commandLine.LocalPort.Value :
                    45118);
        }

        /// <summary>
        /// Create and connect manager to the local service.
        /// </summary>
        /// <param name="commandLine">The command-line.</param>
        /// <returns>The manager.</returns>
        private static Zendeno.Manager ConnectToLocalManager(
            CommandLine commandLine)
        {
            return new Zendeno.Manager(
                commandLine.LocalHost != null ?
                    commandLine.LocalHost :
                    "localhost",
                commandLine.LocalPort.HasValue ?
                    commandLine.LocalPort.Value :
                    45118);
        }

        /// <summary>
        /// Gets the connected local manager.
        /// </summary>
        public Zendeno.Manager LocalManager
        {
            get
            {
                // Connected on first access. The same manager is then reused for queue, job and
                // driver lookups until Dispose disconnects it.
                if (this._localManager == null)
                {
                    this._localManager = CommandContext.ConnectToLocalManager(
                        this._commandLine);
                }

                return this._localManager;
            }
        }

        /// <summary>
        /// Gets the configurator connected to the configurator service
        /// running on the local machine.
        /// </summary>
        public Configurator LocalConfigurator
        {
            get
            {
                return this._localConfigurator.Value;
            }
        }

        /// <summary>
        /// Gets the connected remote manager.
        /// </summary>
        private Zendeno.Manager RemoteManager
        {
            get
            {
                if (this._remoteManager == null)
                {
                    this._remoteManager = CommandContext.ConnectToRemoteManager(
                        this._commandLine);
                }

                return this._remoteManager;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the queue is specified.
        /// </summary>
        public Boolean QueueSpecified
        {
            get
            {
                return this._commandLine.Queue != null;
            }
        }

        /// <summary>
        /// Gets the queue specified in the command-line.
        /// </summary>
        public Zendeno.Queue Queue
        {
            get
            {
                if (this._queue == null)
                {
                    // This check runs only while no queue has been resolved. Once a queue is
                    // found, it is returned without looking at the command line again.
                    if (!this.QueueSpecified)
                    {
                        throw new InvalidOperationException(
                            "Unspecified queue.");
                    }

                    // Queues are listed through the local manager, not the remote one.
                    // Non-browsable queues are included, so a hidden queue can still be found by
                    // name whatever the Hidden option says.
                    var queues = new Zendeno.QueueCollection(
                        this.LocalManager)
                    {
                        IncludeDetails = true,
                        IncludeNonBrowsable = true
                    };

                    // The collection is presumably empty until refreshed, so Refresh has to come
                    // before the name lookup.
                    queues.Refresh();

                    this._queue = ObjectLocator.GetQueueByName(
                        queues,
                        this._commandLine.Queue);
                }

                return this._queue;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the job is specified.
        /// </summary>
        public Boolean JobSpecified
        {
            get
            {
                return this._commandLine.Job != null;
            }
        }

        /// <summary>
        /// Gets the job specified in the command-line.
        /// </summary>
        public Zendeno.Job Job
        {
            get
            {
                if (this._job == null)
                {
                    // Resolving the job goes through Queue, so reading Job without a queue option
                    // throws "Unspecified queue." before any job lookup happens.
                    var jobs = new Zendeno.JobCollection(
                        this.Queue)
                    {
                        IncludeDetails = true,
                        IncludeNonBrowsable = true
                    };

                    jobs.Refresh();

                    this._job = ObjectLocator.GetJobByName(
                        jobs,
                        this._commandLine.Job);
                }

                return this._job;
            }
        }

        /// <summary>
        /// Gets a value indicating whether drivers are specified.
        /// </summary>
        public Boolean DriverSpecified
        {
            get
            {
                return this._commandLine.Drivers != null;
            }
        }

        /// <summary>
        /// Gets the drivers specified in the command-line.
        /// </summary>
        public IEnumerable<Zendeno.Driver> Drivers
        {
            get
            {
                if (this._drivers == null)
                {
                    // ToImmutableArray resolves every name once, right here. A lookup failure
                    // therefore surfaces on first access rather than during a later enumeration.
                    // If no driver option was given, Drivers is null and the query throws
                    // ArgumentNullException, so check DriverSpecified first. Duplicate names are
                    // looked up and kept twice.
                    this._drivers =
                        (from d in this._commandLine.Drivers
                         select ObjectLocator.GetDriverByName(
                             this.LocalManager, d)).
                        ToImmutableArray();
                }

                return this._drivers;
            }
        }

        /// <summary>
        /// Gets the job or print queue priority specified in the command-line.
        /// </summary>
        public Int32 Priority
        {
            get
            {
                // Throws InvalidOperationException when no priority was given; check
                // PrioritySpecified first.
                return this._commandLine.Priority.Value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the job or print queue
        /// priority is specified.
        /// </summary>
        public Boolean PrioritySpecified
        {
            get
            {
                return this._commandLine.Priority.HasValue;
            }
        }

        /// <summary>
        /// Gets the object name specified in the command-line.
        /// </summary>
        public String Name
        {
            get
            {
                return this._commandLine.Name;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the object name is specified.
        /// </summary>
        public Boolean NameSpecified
        {
            get
            {
                return this._commandLine.Name != null;
            }
        }

        /// <summary>
        /// Gets the single argument specified in the command-line.
        /// </summary>
        public String SingleArgument
        {
            get
            {
                return this._commandLine.SingleArgument;
            }
        }

        /// <summary>
        /// Gets a value indicating whether debug information output allowed.
        /// </summary>
        public Boolean IsVerbose
        {
            get
            {
                return this._commandLine.Verbose;
            }
        }

        /// <summary>
        /// Gets a value indicating whether we should wait for a job
        /// or a print to be completed.
        /// </summary>
        public Boolean WaitForCompletion
        {
            get
            {
                return this._commandLine.Wait;
            }
        }

        /// <summary>
        /// Gets a value indicating whether hidden objects should be taken into account.
        /// </summary>
        public Boolean Hidden
        {
            get
            {
                return this._commandLine.Hidden;
            }
        }
    }
}
