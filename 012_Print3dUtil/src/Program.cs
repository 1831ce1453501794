/*
 * Runs a console tool that administers a print service: it parses the arguments into a
 * CommandLine, shows a banner and dispatches one command through ExecuteCommand. Some commands go
 * to Commands.* classes inside a disposable CommandContext, and the rest are handled here. The
 * local handlers connect a Manager for lookups, jobs and queue state, and use a Configurator to
 * register or unregister devices, drivers and queues. Names typed by the user are resolved to
 * objects and ids through ObjectLocator before any change is made. Any exception reaches Main,
 * which prints it and turns it into the process exit code.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Nordeno;
using Nordeno.BuildProcessor.Client;
using Nordeno.IO;
using Nordeno.Linq;
using Nordeno.Reflection;
using Nordeno.Text;
using Nordeno.Threading;
using Zendeno;
using Print3dService;

namespace Print3dUtil
{
    /// <summary>
    /// The entry point of the print queue administration utility.
    /// </summary>
    static class Program
    {
        #region Methods
        /// <summary>
        /// Shows the utility introduction.
        /// </summary>
        static void ShowBanner()
        {
            // Main presets the flag from -nologo, so with that option this method prints nothing.
            // Once the banner is printed, later calls (for example from the error handler) do not
            // print it again.
            if (!_bannerShown)
            {
                Console.WriteLine("{0}, Version {1}, {2}", AssemblyHelper.GetAssemblyTitle(typeof(Program)), AssemblyHelper.GetAssemblyVersion(typeof(Program)), AssemblyHelper.GetAssemblyCopyright(typeof(Program)));
                Console.WriteLine();
                _bannerShown = true;
            }
        }
        /// <summary>
        /// Shows the help message.
        /// </summary>
        static void Help()
        {
            // The help text lists only part of the commands that ExecuteCommand dispatches, so
            // commands such as monitor or getAccess have no entry here.
            string[] messages =
                {
                    "Usage: " + Path.GetFileName(typeof(Program).Assembly.Location) + " [<command> [options...]]",
                    String.Empty,
                    "If no command is supplied then current status of running print queues will be displayed.",
                    String.Empty,
                    "Display current status of running print queues:",
                    "  status [-hidden] [-verbose]",
                    String.Empty,
                    "Display the list of registered print devices:",
                    "  devices",
                    String.Empty,
                    "Remove existing print device:",
                    "  remove -device <name>",
                    String.Empty,
                    "Add new print driver:",
                    "  add -driver <driver_definition_file>",
                    String.Empty,
                    "Display the list of registered print drivers:",
                    "  drivers [-verbose]",
                    String.Empty,
                    "Remove existing print driver:",
                    "  remove -driver <name>",
                    String.Empty,
                    "Add new print queue:",
                    "  add -queue <name> [-driver <name> [-model <name>] | -host <name> -port <number>] [-location <text>] [-comment <text>]",
                    String.Empty,
                    "Display the list of registered print queues:",
                    "  queues",
                    String.Empty,
                    "Remove existing print queue:",
                    "  remove -queue <name>",
                    String.Empty,
                    "Add process job:",
                    "  add -job <name> [-queue <name>] -process [<processorId>] [-processLocally] [-outputDirectory <path>] [-overwrite] [-paused] [-keepInQueue] [-wait [<timeout>]] [-transient] <file1> [...<fileN>]",
                    String.Empty,
                    "Add print job:",
                    "  add -job <name> [-queue <name>] [-processLocally] -print [-paused] [-keepInQueue] [-wait [<timeout>]] <file1> [...fileN]",
                    String.Empty,
                    "Remove existing job:",
                    "  remove -job <name> [-queue <name>]",
                    String.Empty,
                    "Change print queue properties:",
                    "  change -queue <name> [-name <text>] [-location <text>] [-comment <text>] [-driver <name>]",
                    String.Empty,
                    "Pause queue or job:",
                    "  pause -queue <name> [-job <name> [-force]]",
                    String.Empty,
                    "Resume queue or job:",
                    "  resume -queue <name> [-job <name>]",
                    String.Empty,
                    "Purge print queue from jobs:",
                    "  purge -queue <name>"
                };

            foreach (string message in messages)
            {
                Console.WriteLine(message);
            }
        }
        /// <summary>
        /// Executes parsed command.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void ExecuteCommand(CommandLine commandLine)
        {
            // Maps the parsed command to a handler; a command with no case lands in default and
            // throws NotImplementedException with the command name.
            switch (commandLine.Command)
            {
                case Command.Add:

                    // For add, the branches are tried in order: a job name first, then a queue
                    // name, then drivers. So "add -queue Q -driver D" creates a queue and hands D
                    // to AddQueue, and only a lone "-driver file" registers a driver.
                    if (!String.IsNullOrEmpty(commandLine.Job))
                    {
                        // The file list that was given selects the job kind. A job with process
                        // files is a process job even if print files are also present.
                        if (commandLine.ProcessFiles != null)
                        {
                            AddProcessJob(commandLine);
                        }
                        else
                        {
                            if (commandLine.PrintFiles != null)
                            {
                                AddPrintJob(commandLine);
                            }
                            else
                            {
                                // Thrown when -job names a job but no -process or -print files
                                // were given.
                                throw new InvalidOperationException("Cannot determinate type of job to be added.");
                            }
                        }
                    }
                    else
                    {
                        if (!String.IsNullOrEmpty(commandLine.Queue))
                        {
                            AddQueue(commandLine);
                        }
                        else
                        {
                            if (commandLine.Drivers != null)
                            {
                                AddDriver(commandLine);
                            }
                            else
                            {
                                throw new InvalidOperationException("Cannot determinate type of object to be added.");
                            }
                        }
                    }

                    break;

                case Command.AddPrinter:

                    // Each Commands.* call gets its own context, which the using block disposes as
                    // soon as the command returns.
                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.AddPrinter.Run(commandContext);
                    }

                    break;

                case Command.AssignDriver:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.AssignDriver.Run(commandContext);
                    }

                    break;

                case Command.Change:

                    // Change tests Job only for null, so an empty job name still goes to ChangeJob
                    // rather than ChangeQueue.
                    if (commandLine.Job != null)
                    {
                        using (var commandContext = new CommandContext(commandLine))
                        {
                            Commands.ChangeJob.Run(commandContext);
                        }

                        break;
                    }

                    // With no job given, change applies to the queue named by -queue.
                    ChangeQueue(commandLine);

                    break;

                case Command.DisableDriver:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.ControlDriver.EnableDriver(commandContext, false);
                    }

                    break;

                case Command.EnableDriver:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.ControlDriver.EnableDriver(commandContext, true);
                    }

                    break;

                case Command.GetAccess:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.GetAccess.Run(commandContext);
                    }

                    break;

                case Command.GetPrintAttachments:

                    // With -wait the attachments are fetched with the blocking Get call; without
                    // it GetAsync is used.
                    GetPrintAttachments(commandLine, commandLine.Wait ? GetPrintAttachmentsMode.Get : GetPrintAttachmentsMode.GetAsync);

                    break;

                case Command.GetPrintInformation:

                    // Same choice for print information: -wait selects GetLog, otherwise
                    // GetLogAsync.
                    GetPrintInformation(commandLine, commandLine.Wait ? GetPrintInformationMode.Get : GetPrintInformationMode.GetAsync);

                    break;

                case Command.GetDeviceStates:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.GetDeviceStates.Run(commandContext);
                    }

                    break;

                case Command.Help:

                    Help();

                    break;

                case Command.Monitor:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.MonitorQueue.Run(commandContext);
                    }

                    break;

                case Command.ListDevices:

                    ListDevices(commandLine);

                    break;

                case Command.ListDrivers:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.ListDrivers.Run(commandContext);
                    }

                    break;

                case Command.ListProcessors:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.ListProcessors.Run(commandContext);
                    }

                    break;

                case Command.ListProperties:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.ListProperties.Run(commandContext);
                    }

                    break;

                case Command.ListQueues:

                    ListQueues(commandLine);

                    break;

                case Command.None:

                    // Running without a command shows the same output as the status command.
                    Status(commandLine);

                    break;

                case Command.OpenQueues:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.OpenQueues.Run(commandContext);
                    }

                    break;

                case Command.Pause:

                    PauseResume(commandLine, true);

                    break;

                case Command.PeekPrintAttachments:

                    GetPrintAttachments(commandLine, GetPrintAttachmentsMode.Peek);

                    break;

                case Command.PeekPrintInformation:

                    GetPrintInformation(commandLine, GetPrintInformationMode.Peek);

                    break;

                case Command.ProcessRequest:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        // The -processLocally switch is passed on as a separate argument rather
                        // than read from the context.
                        Commands.ProcessRequest.Run(commandContext, commandLine.ProcessLocally);
                    }

                    break;

                case Command.Purge:

                    PurgeQueue(commandLine);

                    break;

                case Command.Remove:

                    // For remove, the checks run in this order: device, then drivers, then job,
                    // then queue. "remove -job J -queue Q" therefore removes the job, and Q is
                    // only used to find it.
                    if (!String.IsNullOrEmpty(commandLine.Device))
                    {
                        RemoveDevice(commandLine);
                    }
                    else
                    {
                        if (commandLine.Drivers != null)
                        {
                            RemoveDriver(commandLine);
                        }
                        else
                        {
                            if (!String.IsNullOrEmpty(commandLine.Job))
                            {
                                RemoveJob(commandLine);
                            }
                            else
                            {
                                if (!String.IsNullOrEmpty(commandLine.Queue))
                                {
                                    RemoveQueue(commandLine);
                                }
                                else
                                {
                                    throw new InvalidOperationException("Cannot determinate type of object to be removed.");
                                }
                            }
                        }
                    }

                    break;

                case Command.RestartDriver:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.ControlDriver.RestartDriver(commandContext);
                    }

                    break;

                case Command.Resume:

                    PauseResume(commandLine, false);

                    break;

                case Command.ShowJobSD:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.GetAccess.ShowJobSD(commandContext);
                    }

                    break;

                case Command.ShowQueueSD:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.GetAccess.ShowQueueSD(commandContext);
                    }

                    break;

                case Command.ShowServerSD:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.GetAccess.ShowServerSD(commandContext);
                    }

                    break;

                case Command.StartDriver:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.ControlDriver.StartDriver(commandContext);
                    }

                    break;

                case Command.Status:

                    Status(commandLine);

                    break;

                case Command.StopDriver:

                    using (var commandContext = new CommandContext(commandLine))
                    {
                        Commands.ControlDriver.StopDriver(commandContext);
                    }

                    break;

                default:

                    // Reached for any Command value without a case above; Main prints the
                    // exception and uses it for the exit code.
                    throw new NotImplementedException(String.Format(CultureInfo.CurrentCulture, "Command \"{0}\" is not implemented.", commandLine.Command));
            }
        }

        /// <summary>
        /// Connect to remote manager.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static Manager ConnectToRemoteManager(CommandLine commandLine)
        {
            // Only a null host is rejected here; the port defaults to 45118 when -port is absent.
            if (commandLine.Host == null)
            {
                throw new ArgumentException("Missed host name.");
            }

            // The returned Manager stays connected until the caller calls Disconnect.
            return new Manager(commandLine.Host, commandLine.Port != null ? commandLine.Port.Value : 45118);
        }
        /// <summary>
        /// Creates print device configurator basing on specified command arguments.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        /// <returns>A new instance of print device configurator.</returns>
        static Configurator CreateConfigurator(CommandLine commandLine)
        {
            // Uses LocalHost and LocalPort, not Host and Port, with the defaults "localhost" and
            // 45118. Host and Port name only the remote side in AddRemoteDevice.
            return new Configurator(commandLine.LocalHost != null ? commandLine.LocalHost : "localhost", commandLine.LocalPort != null ? commandLine.LocalPort.Value : 45118);
        }
        /// <summary>
        /// Connects to print device manager basing on specified command arguments.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        /// <returns>A new instance of print device manager.</returns>
        static Manager ConnectToManager(CommandLine commandLine)
        {
            // Every local handler connects through here, so the same LocalHost and LocalPort
            // defaults apply to all of them.
            return new Manager(commandLine.LocalHost != null ? commandLine.LocalHost : "localhost", commandLine.LocalPort != null ? commandLine.LocalPort.Value : 45118);
        }
        /// <summary>
        /// Gets named print queue. Throws an user friendly exception if print queue is not registered in the print device manager.
        /// </summary>
        static Queue GetNamedQueue(Manager manager, string queueName)
        {
            // Both flags are set so that hidden (non-browsable) queues can also be found by name
            // and come back with their details.
            var queues = new QueueCollection(manager)
            {
                IncludeDetails = true,
                IncludeNonBrowsable = true
            };

            queues.Refresh();
            // The lookup runs on the list read by this Refresh; a missing name makes ObjectLocator
            // throw.
            return ObjectLocator.GetQueueByName(queues, queueName);
        }
        /// <summary>
        /// Gets named job. Throws an user friendly exception if job is not present in the print queue.
        /// </summary>
        static Job GetNamedJob(Queue queue, string jobName)
        {
            // Hidden jobs are included too, so a job flagged Hidden can still be paused, removed
            // or inspected by name.
            var jobs = new JobCollection(queue)
            {
                IncludeDetails = true,
                IncludeNonBrowsable = true
            };

            jobs.Refresh();
            return ObjectLocator.GetJobByName(jobs, jobName);
        }

        /// <summary>
        /// Implements device list command.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void ListDevices(CommandLine commandLine)
        {
            var manager = ConnectToManager(commandLine);
            // Hidden queues are included so that a device used only by a hidden queue is still
            // marked as in use.
            var queues = new QueueCollection(manager)
            {
                IncludeDetails = true,
                IncludeNonBrowsable = true
            };

            queues.Refresh();

            // A set of the device ids that queues refer to, so each device can be checked against
            // it in constant time.
            var devicesInUse = new HashSet<Guid>(queues.Select(q => q.Device.Id));
            IEnumerable<Device> devices = manager.GetDevices();

            if (devices.Any())
            {
                int i = 0;

                foreach (Device device in devices)
                {
                    // Each device is refreshed before printing, so the name shown is the current
                    // one.
                    device.Refresh();
                    // The index is printed right-aligned in two columns, for example " 1. Printer
                    // A (in use)".
                    Console.WriteLine("{0,2}. {1}{2}", ++i, device.Name, devicesInUse.Contains(device.Id) ? " (in use)" : String.Empty);
                }
            }
            else
            {
                Console.WriteLine("No print devices found.");
            }

            manager.Disconnect();
        }
        /// <summary>
        /// Implements device remove command.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void RemoveDevice(CommandLine commandLine)
        {
            // An empty device name is rejected before any connection is made.
            if (String.IsNullOrEmpty(commandLine.Device))
            {
                throw new Exception("Missed print device name.");
            }

            var manager = ConnectToManager(commandLine);
            // The name is resolved to a device through the manager first, because the configurator
            // unregisters by id.
            Device device = ObjectLocator.GetDeviceByName(manager, commandLine.Device);

            // The manager connection is closed before the configurator call; only the resolved id
            // is used after this point.
            manager.Disconnect();
            CreateConfigurator(commandLine).UnregisterDevice(device.Id);
            Console.WriteLine("The print device was removed successfully.");
        }

        /// <summary>
        /// Implements add driver command.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void AddDriver(CommandLine commandLine)
        {
            // Single throws unless exactly one driver definition file was given. The path is made
            // absolute against the current directory before it is passed to the configurator.
            CreateConfigurator(commandLine).RegisterDriver(Path.GetFullPath(commandLine.Drivers.Single()));
            Console.WriteLine("The print driver was added successfully.");
        }
        /// <summary>
        /// Implements driver remove command.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void RemoveDriver(CommandLine commandLine)
        {
            var manager = ConnectToManager(commandLine);
            // Single requires exactly one driver name, and ObjectLocator throws if no registered
            // driver has that name.
            var driver = ObjectLocator.GetDriverByName(manager, commandLine.Drivers.Single());

            manager.Disconnect();
            // Removal goes through the configurator using the id resolved above.
            CreateConfigurator(commandLine).UnregisterDriver(driver.Id, false);

            Console.WriteLine("The print driver was removed successfully.");
        }

        /// <summary>
        /// Implements device add command.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void AddQueue(CommandLine commandLine)
        {
            // AddQueue is only reached from ExecuteCommand when Queue is non-empty, so this check
            // matters only for a null name.
            if (commandLine.Queue == null)
            {
                throw new Exception("Missed queue name.");
            }

            // A non-empty host means the queue copies a remote queue; otherwise a local device is
            // created from the given drivers.
            if (!String.IsNullOrEmpty(commandLine.Host))
            {
                AddRemoteDevice(commandLine);
            }
            else
            {
                AddLocalDevice(commandLine);
            }
        }
        /// <summary>
        /// Implements add local device command.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void AddLocalDevice(CommandLine commandLine)
        {
            // At least one driver name is required, because the device model is chosen from the
            // printers those drivers support.
            if (commandLine.Drivers == null || !commandLine.Drivers.Any())
            {
                throw new InvalidOperationException("Unspecified driver.");
            }

            var manager = ConnectToManager(commandLine);
            // Every name is resolved up front, so an unknown driver name aborts before anything is
            // registered.
            var drivers = commandLine.Drivers.Select(d => ObjectLocator.GetDriverByName(manager, d)).ToImmutableArray();

            // Drivers are refreshed before GetSupportedPrinters is read.
            drivers.ForEach(d => d.Refresh());

            Printer printer = null;
            // Collects the printers supported by all the drivers, leaving out entries whose model
            // id counts as the "any printer" model.
            ImmutableArray<Printer> printers = drivers.
                                                    SelectMany(d => d.GetSupportedPrinters()).
                                                    Where(p => !ObjectLocator.IsAnyPrinterModel(p.ModelId)).
                                                    ToImmutableArray();

            if (commandLine.Model != null)
            {
                Guid modelId = Guid.Empty;

                // -model is tried first as a GUID and matched against ModelId; otherwise it is
                // compared to the printer name ignoring case in the current culture, so "Model X"
                // matches "model x".
                if (Guid.TryParse(commandLine.Model, out modelId))
                {
                    printer = printers.FirstOrDefault(i => i.ModelId == modelId);
                }
                else
                {
                    printer = printers.FirstOrDefault(i => StringComparer.CurrentCultureIgnoreCase.Equals(i.Name, commandLine.Model));
                }

                if (printer == null)
                {
                    throw new Exception("Driver doesn't support the specified device model.");
                }
            }
            else
            {
                // Without -model the choice must be unique. Two supported printers throw this
                // message, and zero printers make Single below throw InvalidOperationException.
                if (printers.Count() > 1)
                {
                    throw new Exception("Driver supports more than one device model. Please, specify exact model identifier.");
                }

                printer = printers.Single();
            }

            var configurator = CreateConfigurator(commandLine);
            // The new device takes the name and model of the printer that was chosen.
            var deviceInformation = new DeviceCreationInformation
            {
                Name = printer.Name,
                ModelId = printer.ModelId
            };
            Guid deviceId = configurator.RegisterDevice(deviceInformation);
            // The queue lists every given driver, not only the one whose printer was chosen, and
            // -hidden makes it non-browsable.
            var queueInformation = new QueueCreationInformation
            {
                Name = commandLine.Queue,
                DriverIds = drivers.Select(d => d.Id).ToArray(),
                DeviceId = deviceId,
                Location = commandLine.Location,
                Comment = commandLine.Comment,
                NonBrowsable = commandLine.Hidden
            };
            Guid queueId = configurator.RegisterQueue(queueInformation);
            var queue = new Queue(manager, queueId);

            // The queue is initialised through the manager connection, so this step has to come
            // before Disconnect.
            new Print3dViewModel.QueueInitializer().Initialize(queue);
            manager.Disconnect();
            Console.WriteLine("The print queue was successfully created.");
        }
        /// <summary>
        /// Implements add remote device command.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void AddRemoteDevice(CommandLine commandLine)
        {
            // The remote manager must be reachable and must have a queue with the given name; the
            // new local queue copies that queue.
            var sourceManager = ConnectToRemoteManager(commandLine);
            var sourceQueue = GetNamedQueue(sourceManager, commandLine.Queue);
            Device sourceDevice = sourceQueue.Device;

            // The source device is refreshed so that its name and ModelId are current for the
            // driver matching below.
            sourceDevice.Refresh();

            var targetManager = ConnectToManager(commandLine);
            Driver driver = null;

            // An explicit -driver must support the model of the remote device; otherwise this
            // fails with the driver and device names.
            if (commandLine.Drivers != null)
            {
                driver = ObjectLocator.GetDriverByName(targetManager, commandLine.Drivers.Single());
                driver.Refresh();

                if (!driver.GetSupportedPrinters().Any(p => p.ModelId == sourceDevice.ModelId))
                {
                    throw new Exception(String.Format(CultureInfo.CurrentCulture, "\"{0}\" doesn't support \"{1}\".", driver.Name, sourceDevice.Name));
                }
            }

            // With no explicit driver, the local driver with the same id as the remote queue's
            // driver is preferred, and it is kept only if it supports the device model.
            if (driver == null)
            {
                Driver sourceDriver = sourceQueue.Driver;

                if (sourceDriver == null)
                {
                    Console.WriteLine("WARNING: The remote queue has no driver assigned.");
                }
                else
                {
                    driver = targetManager.GetDrivers().FirstOrDefault(d => d.Id == sourceDriver.Id);

                    if (driver != null)
                    {
                        driver.Refresh();

                        if (!driver.GetSupportedPrinters().Any(p => p.ModelId == sourceDevice.ModelId))
                        {
                            driver = null;
                        }
                    }
                }
            }

            if (driver == null)
            {
                // The last fallback is the first local driver that supports the model. Drivers are
                // refreshed one by one inside the predicate, and the search stops at the first
                // match.
                driver = targetManager.GetDrivers().FirstOrDefault(d =>
                                                {
                                                    d.Refresh();
                                                    return d.GetSupportedPrinters().FirstOrDefault(p => p.ModelId == sourceDevice.ModelId) != null;
                                                });
            }

            if (driver == null)
            {
                throw new Exception(String.Format(CultureInfo.CurrentCulture, "No driver supporting \"{0}\" found.", sourceDevice.Name));
            }

            var configurator = CreateConfigurator(commandLine);
            // The local device copies the remote device's name and model.
            var deviceInformation = new DeviceCreationInformation
            {
                Name = sourceDevice.Name,
                ModelId = sourceDevice.ModelId
            };
            Guid deviceId = configurator.RegisterDevice(deviceInformation);
            // The queue copies the remote queue's name, location and comment, so -location and
            // -comment are not used on this path. Remote records where the source queue is
            // located.
            var queueInformation = new QueueCreationInformation
            {
                Name = sourceQueue.Name,
                DriverIds = new[] { driver.Id },
                DeviceId = deviceId,
                Location = sourceQueue.Location,
                Comment = sourceQueue.Comment,
                NonBrowsable = commandLine.Hidden,
                Remote = new QueueCreationInformation.RemoteInformation
                {
                    Host = sourceManager.Host,
                    Port = sourceManager.Port,
                    QueueId = sourceQueue.Id
                }
            };
            Guid queueId = configurator.RegisterQueue(queueInformation);
            var queue = new Queue(targetManager, queueId);

            // The queue is initialised before either connection is closed.
            new Print3dViewModel.QueueInitializer().Initialize(queue);
            targetManager.Disconnect();
            sourceManager.Disconnect();
            Console.WriteLine("The print queue was successfully added.");
        }

        /// <summary>
        /// Lists print queues.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void ListQueues(CommandLine commandLine)
        {
            var manager = ConnectToManager(commandLine);
            var queues = new QueueCollection(manager);

            // Hidden queues are listed only with -hidden.
            queues.IncludeNonBrowsable = commandLine.Hidden;
            queues.IncludeDetails = true;
            queues.Refresh();

            if (queues.Any())
            {
                int i = 0;

                foreach (Queue queue in queues)
                {
                    Console.Write("{0,2}. {1}", ++i, queue.Name);

                    if (commandLine.Verbose)
                    {
                        // -verbose adds the queue id in parentheses after the name.
                        Console.Write(" ({0})", queue.Id);
                    }

                    Console.WriteLine();
                }
            }
            else
            {
                Console.WriteLine("No print queues found.");
            }

            manager.Disconnect();
        }
        /// <summary>
        /// Removes queue from the server.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void RemoveQueue(CommandLine commandLine)
        {
            var manager = ConnectToManager(commandLine);
            // Finds the queue by name to get its id; the configurator then unregisters it by that
            // id.
            Guid queueId = GetNamedQueue(manager, commandLine.Queue).Id;

            manager.Disconnect();
            CreateConfigurator(commandLine).UnregisterQueue(queueId);
            Console.WriteLine("The print queue was successfully removed.");
        }

        /// <summary>
        /// Pauses or resumes queue or job.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        /// <param name="pause">
        /// <b>true</b> if object should be paused; otherwise object should be resumed.
        /// </param>
        static void PauseResume(CommandLine commandLine, bool pause)
        {
            var manager = ConnectToManager(commandLine);
            var queue = GetNamedQueue(manager, commandLine.Queue);

            // With -job the action applies to that job inside the named queue; without it, the
            // queue itself is paused or resumed.
            if (commandLine.Job != null)
            {
                Job job = GetNamedJob(queue, commandLine.Job);

                if (pause)
                {
                    // With -force, pausing a job aborts it instead; -force has no effect on resume
                    // or on a queue.
                    if (commandLine.Force)
                    {
                        job.Abort();
                    }
                    else
                    {
                        job.Pause();
                    }
                }
                else
                {
                    job.Resume();
                }
            }
            else
            {
                if (pause)
                {
                    queue.Pause();
                }
                else
                {
                    queue.Resume();
                }
            }

            // The message names a job or a queue depending on whether -job was given.
            Console.WriteLine("The print {0} was successfully {1}.", commandLine.Job != null ? "job" : "queue", pause ? "paused" : "resumed");
            manager.Disconnect();
        }

        /// <summary>
        /// Applies specified changes to print queue.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void ChangeQueue(CommandLine commandLine)
        {
            var manager = ConnectToManager(commandLine);
            var queue = GetNamedQueue(manager, commandLine.Queue);

            // Refresh before setting properties, so Commit starts from the current state.
            queue.Refresh();

            // Commit is called only when at least one of name, location or comment was given.
            if (commandLine.Name != null || commandLine.Location != null || commandLine.Comment != null)
            {
                if (commandLine.Name != null)
                {
                    queue.Name = commandLine.Name;
                }

                if (commandLine.Location != null)
                {
                    queue.Location = commandLine.Location;
                }

                if (commandLine.Comment != null)
                {
                    queue.Comment = commandLine.Comment;
                }

                queue.Commit();
            }

            if (commandLine.Drivers != null)
            {
                Configurator configurator = CreateConfigurator(commandLine);
                DriverSetup currentDriverSetup = configurator.GetDriverSetup(queue.Id);
                // The drivers to assign come from -driver, and the ones to unassign are those
                // assigned now but missing from that list. Example: current {A, B} and -driver B C
                // give assign {B, C} and unassign {A}.
                Guid[] assignDrivers = commandLine.Drivers.Select(d => ObjectLocator.GetDriverByName(manager, d).Id).ToArray();
                Guid[] unassignDrivers = currentDriverSetup.Drivers.Select(d => d.Id).Except(assignDrivers).ToArray();
                // Stays true when no switch is attempted, for example with -hidden, so the driver
                // setup is then committed without a switch.
                bool deviceOperationsSuccessful = true;

                // The driver switch with a view runs only when -hidden is not given.
                if (!commandLine.Hidden)
                new Action(() => // A method of its own: Mono loads the WPF types that a method names when it compiles it.
                {
                    // The view connects to the same host and port as the manager, with telemetry
                    // turned off.
                    Print3dViewModel.IView view = Print3dViewModel.ViewFactory.CreateDefaultView(new Print3dViewModel.CreateViewOptions()
                    {
                        ServerHost = manager.Host,
                        ServerPort = manager.Port,
                        Telemetry = Zendeno.Telemetry.TelemetryFactory.DisabledService
                    });

                    foreach (Guid driverId in assignDrivers)
                    {
                        // The queue is switched to each driver in turn; the loop stops at the
                        // first switch that fails.
                        deviceOperationsSuccessful = CommonUI.DriverSwitchHelper.Switch(queue.Id, driverId, new CommonUI.DriverSwitchOptions()
                        {
                            View = view
                        });

                        if (!deviceOperationsSuccessful)
                        {
                            // Error is displayed in the GUI with desktop mode.
                            break;
                        }
                    }
                })();

                // After a failed switch the configurator setup is left unchanged.
                if (deviceOperationsSuccessful)
                {
                    // The update is committed only if something has to be assigned or unassigned.
                    // -wait is passed to Commit.
                    if (assignDrivers.Any() || unassignDrivers.Any())
                    {
                        configurator.
                            UpdateDriverSetup().
                            AssignDriverToQueue(queue.Id, assignDrivers).
                            UnassignDriverFromQueue(queue.Id, unassignDrivers).
                            Commit(commandLine.Wait);
                    }
                }
            }

            manager.Disconnect();
            Console.WriteLine("The changes were successfully applied to the print queue.");
        }

        /// <summary>
        /// Purges specified queue from all jobs.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void PurgeQueue(CommandLine commandLine)
        {
            var manager = ConnectToManager(commandLine);
            var queue = GetNamedQueue(manager, commandLine.Queue);

            // Refresh so the name shown in the message is current.
            queue.Refresh();
            Console.WriteLine("Purging \"{0}\"...", queue.Name);
            queue.Purge();
            manager.Disconnect();
            Console.WriteLine("The print queue was successfully purged from the jobs.");
        }

        /// <summary>
        /// Implements status command.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void Status(CommandLine commandLine)
        {
            var manager = ConnectToManager(commandLine);
            var queues = new QueueCollection(manager);

            queues.IncludeDetails = true;
            // -hidden includes hidden queues here, and below it does the same for hidden jobs.
            queues.IncludeNonBrowsable = commandLine.Hidden;
            queues.Refresh();

            if (queues.Any())
            {
                int i = 0;

                foreach (Queue queue in queues)
                {
                    // Without -verbose the id slot is empty, which leaves two spaces between the
                    // name and "at".
                    Console.WriteLine("{0}. Queue \"{1}\" {2} at \"{3}\" is {4}:",
                        ++i,
                        queue.Name,
                        commandLine.Verbose ? queue.Id.ToString() : String.Empty,
                        queue.Location,
                        queue.Status);

                    var jobs = new JobCollection(queue);

                    jobs.IncludeDetails = true;
                    jobs.IncludeNonBrowsable = commandLine.Hidden;
                    jobs.Refresh();

                    foreach (Job job in jobs)
                    {
                        Console.Write("    ");

                        if (commandLine.Verbose)
                        {
                            Console.Write("{0} | ", job.Id);
                        }

                        // Name, status and flags are cut to fixed widths of 20, 16 and 16
                        // characters and padded on the left, so the columns line up.
                        Console.Write("{0,-20} {1,-16} {2,-16}", job.Name.TrimToLength(20), job.Status.ToString().TrimToLength(16), job.Flags.ToString().TrimToLength(16));

                        // The output directory is printed only when the job flags say it has one.
                        if (job.Flags.HasFlag(JobFlag.HasOutputDirectory))
                        {
                            Console.Write(" {0}", job.OutputDirectory);
                        }

                        Console.WriteLine();
                    }

                    Console.WriteLine();
                }
            }
            else
            {
                Console.WriteLine("No print queues found.");
            }

            // Server health is checked after the listing through a separate configurator
            // connection, and each detected problem prints a warning.
            ServerHealth health = CreateConfigurator(commandLine).QueryServerHealth(false);

            if (health.StorageCorrupted)
            {
                Console.WriteLine("WARNING: Detected a storage corruption.");
            }

            if (health.UnexpectedShutdown)
            {
                Console.WriteLine("WARNING: Detected an unexpected server shutdown.");
            }

            manager.Disconnect();
        }

        /// <summary>
        /// Implements add process job command.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        /// <remarks>
        /// If processor wasn't specified then preprocessor job will be added.
        /// </remarks>
        static void AddProcessJob(CommandLine commandLine)
        {
            // Expands the -process arguments into a list of files; -recursive is passed on to the
            // expansion.
            string[] files = DirectoryEx.BuildFileList(commandLine.ProcessFiles, commandLine.Recursive).ToArray();
            string jobName = null;

            // An explicit job name wins. Otherwise a single file gives its name without extension
            // (parts\gear.stl gives "gear"), and several files throw.
            if (!String.IsNullOrEmpty(commandLine.Job))
            {
                jobName = commandLine.Job;
            }
            else if (files.Count() == 1)
            {
                jobName = Path.GetFileNameWithoutExtension(files.Single());
            }
            else
            {
                throw new Exception("Unspecified job name.");
            }

            var manager = ConnectToManager(commandLine);
            var queue = GetNamedQueue(manager, commandLine.Queue);
            var job = queue.AddJob(jobName);

            job.Files = files;
            // The base flags are set first, and every option below only adds flags to them;
            // -transient can also remove one.
            job.Flags = JobFlag.ProduceTransferable | JobFlag.SaveUra;

            if (commandLine.Overwrite)
            {
                job.Flags |= JobFlag.OverwriteOutputDirectory;
            }

            if (commandLine.KeepInQueue)
            {
                job.Flags |= JobFlag.KeepInQueue;
            }

            if (commandLine.ProcessLocally)
            {
                job.Flags |= JobFlag.ProcessLocally;
            }

            if (commandLine.Hidden)
            {
                job.Flags |= JobFlag.Hidden;
            }

            // Transient jobs are always hidden and processed locally, and they do not produce
            // transferable output. A warning is printed only for a switch the user left out.
            if (commandLine.Transient)
            {
                job.Transient = true;

                if (!commandLine.Hidden)
                {
                    Console.WriteLine("WARNING: Forcing -hidden when -transient is specified.");
                }

                if (!commandLine.ProcessLocally)
                {
                    Console.WriteLine("WARNING: Forcing -processLocally when -transient is specified.");
                }

                job.Flags |= JobFlag.Hidden | JobFlag.ProcessLocally;
                job.Flags &= ~JobFlag.ProduceTransferable;
            }

            job.OutputDirectory = commandLine.OutputDirectory;

            // Explicit processor ids are resolved against the queue. Otherwise one preprocessor is
            // chosen for the files.
            if (commandLine.Processors != null)
            {
                job.ProcessorIds = ObjectLocator.FindProcessorById(queue, commandLine.Processors).Select(p => p.Id).ToArray();
            }
            else
            {
                Processor processor = ObjectLocator.FindSuitablePreprocessor(queue, files);

                job.ProcessorIds = new[] { processor.Id };

                // A preprocessor that produces output, with no -outputDirectory given, writes to
                // the current directory.
                if (processor.OutputFormatId != ProcessorOutputFormat.None && String.IsNullOrEmpty(job.OutputDirectory))
                {
                    job.OutputDirectory = Directory.GetCurrentDirectory();
                }
            }

            CommitJob(commandLine, manager, job);
            manager.Disconnect();
        }
        /// <summary>
        /// Implements add print job command.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void AddPrintJob(CommandLine commandLine)
        {
            // Same file expansion and job naming as for process jobs.
            string[] files = DirectoryEx.BuildFileList(commandLine.PrintFiles, commandLine.Recursive).ToArray();
            string jobName = null;

            if (!String.IsNullOrEmpty(commandLine.Job))
            {
                jobName = commandLine.Job;
            }
            else if (files.Count() == 1)
            {
                jobName = Path.GetFileNameWithoutExtension(files.Single());
            }
            else
            {
                throw new Exception("Unspecified job name.");
            }

            if (commandLine.PrintFiles == null)
            {
                throw new Exception("No job files provided.");
            }

            // -transient is only warned about here; print jobs never set Transient.
            if (commandLine.Transient)
            {
                Console.WriteLine("WARNING: The print jobs cannot be transient.");
            }

            var manager = ConnectToManager(commandLine);
            var queue = GetNamedQueue(manager, commandLine.Queue);
            var job = queue.AddJob(jobName);

            job.Files = files;
            // Print jobs start with the Print flag only; the options add KeepInQueue,
            // ProcessLocally or Hidden.
            job.Flags = JobFlag.Print;

            if (commandLine.KeepInQueue)
            {
                job.Flags |= JobFlag.KeepInQueue;
            }

            if (commandLine.ProcessLocally)
            {
                job.Flags |= JobFlag.ProcessLocally;
            }

            if (commandLine.Hidden)
            {
                job.Flags |= JobFlag.Hidden;
            }

            if (commandLine.Processors != null)
            {
                job.ProcessorIds = ObjectLocator.FindProcessorById(queue, commandLine.Processors).Select(p => p.Id).ToArray();
            }
            else
            {
                job.ProcessorIds = new[] { ObjectLocator.FindSuitablePreprocessor(queue, files).Id };
            }

            CommitJob(commandLine, manager, job);
            manager.Disconnect();
        }
        /// <summary>
        /// Commits newly created job and waits its completion.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        /// <param name="manager">The parent print queue manager.</param>
        /// <param name="job">The job in sequence to be committed.</param>
        static void CommitJob(CommandLine commandLine, Manager manager, Job job)
        {
            // While waiting, removal of the job is reported as an error below, so -wait forces
            // KeepInQueue.
            if (commandLine.Wait && !commandLine.KeepInQueue)
            {
                job.Flags |= JobFlag.KeepInQueue;
                Console.WriteLine("WARNING: Forced -keepInQueue due to -wait was specified.");
            }

            // Pause, configuration and priority are all applied before Commit, so the job is
            // submitted with them.
            if (commandLine.Paused)
            {
                job.Pause();
            }

            if (commandLine.Configure)
            {
                if (job.CanInvokeConfigureUI)
                {
                    job.InvokeConfigureUI();
                }
                else
                {
                    Console.WriteLine("NOTE: No job configuring available");
                }
            }

            if (commandLine.Priority != null)
            {
                job.Priority = commandLine.Priority.Value;
            }

            job.Commit();
            Console.WriteLine("The job was successfully added.");

            if (commandLine.Wait)
            {
                // The input handle is used only where the console provides one; otherwise only job
                // updates wake the wait and keys are not read.
                WaitHandle inputAvailableEvent;

                ConsoleEx.TryGetInputWaitHandle(out inputAvailableEvent);

                if (inputAvailableEvent != null)
                {
                    Console.WriteLine("Press A to abort job processing or any other key to stop waiting.");
                }

                Console.WriteLine("Waiting for job completion...");

                var queue = job.Queue;
                // The event handlers run on other threads. They push items into the concurrent
                // queue and set the auto-reset event, and the loop below empties the queue each
                // time it wakes.
                var jobUpdated = new AutoResetEvent(false);
                var jobStates = new ConcurrentQueue<object>();
                // Two private sentinel objects mark a lost connection and a deleted job. They are
                // told apart by reference, so no job object can be mistaken for either one.
                object connectionLostSentinel = new object();
                object jobDeletedSentinel = new object();

                manager.ConnectionLost += (sender, e) =>
                {
                    jobStates.Enqueue(connectionLostSentinel);
                    jobUpdated.Set();
                };
                queue.JobUpdated += (sender, e) =>
                {
                    // Only status changes of this job are queued; updates to other jobs, or
                    // updates without a status change, are ignored.
                    if ((e.Job.Id == job.Id) && (e.OldJobStatus != e.Job.Status))
                    {
                        jobStates.Enqueue(e.Job);
                        jobUpdated.Set();
                    }
                };
                queue.JobRemoved += (sender, e) =>
                {
                    if (e.Job.Id == job.Id)
                    {
                        jobStates.Enqueue(jobDeletedSentinel);
                        jobUpdated.Set();
                    }
                };

                // The handlers are attached before this refresh, so a status change after the
                // refresh still arrives as an event. The current state is queued first.
                job.Refresh();
                jobStates.Enqueue(job.IsDeleted ? jobDeletedSentinel : job);

                var waitHandles = inputAvailableEvent != null ? new WaitHandle[] { jobUpdated, inputAvailableEvent } : new WaitHandle[] { jobUpdated };
                bool waitingForUploadIdentifier = false;
                bool jobCompleted = false;

                while (true)
                {
                    object item;

                    // Items are handled in arrival order; a lost connection or a deleted job ends
                    // the wait with an exception.
                    while (jobStates.TryDequeue(out item))
                    {
                        if (item == connectionLostSentinel)
                        {
                            throw new InvalidOperationException("The connection was lost.");
                        }

                        if (item == jobDeletedSentinel)
                        {
                            throw new InvalidOperationException("The job has been deleted from the print queue.");
                        }

                        job = (Job) item;
                        Console.WriteLine("Status changed to {0}", job.Status);

                        // The upload identifier is printed once, the first time the status has
                        // WaitingUploadResult. First throws if the job has no Upload task.
                        if (!waitingForUploadIdentifier && job.Status.HasFlag(JobStatus.WaitingUploadResult))
                        {
                            string uploadId = job.Tasks.First(t => t.Type == JobTaskType.Upload).GetReportValue("UploadId");

                            Console.WriteLine("Upload identifier is {0}", uploadId ?? "<n/a>");
                            waitingForUploadIdentifier = true;
                        }

                        // Completion is checked before error, so a status that is both completed
                        // and in error ends the wait normally.
                        if (job.Status.HasFlag(JobStatus.Completed))
                        {
                            jobCompleted = true;
                            break;
                        }

                        if (job.IsInError)
                        {
                            throw new InvalidOperationException(job.ErrorMessage);
                        }
                    }

                    if (jobCompleted)
                    {
                        break;
                    }

                    // WaitAny returns 1 when console input is ready. KeyAvailable is checked too,
                    // so the loop does not block in ReadKey when there is no key.
                    if ((WaitHandle.WaitAny(waitHandles) == 1) && Console.KeyAvailable)
                    {
                        var keyInfo = Console.ReadKey(true);

                        switch (keyInfo.KeyChar)
                        {
                            // 'A' or 'a' aborts the job and keeps waiting, so the aborted status
                            // is still reported. Any other key stops waiting and leaves the job
                            // running.
                            case 'A':
                            case 'a':

                                job.Abort();
                                break;

                            default:

                                jobCompleted = true;
                                break;
                        }

                        if (jobCompleted)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Implements remove job command.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        static void RemoveJob(CommandLine commandLine)
        {
            // A queue name is required, because the job is looked up inside that queue.
            if (commandLine.Queue == null)
            {
                throw new Exception("Missed print queue name.");
            }

            var manager = ConnectToManager(commandLine);
            var job = GetNamedJob(GetNamedQueue(manager, commandLine.Queue), commandLine.Job);

            // -force passes DeleteJobOptions with Force set; otherwise the plain Delete overload
            // is used.
            if (commandLine.Force)
            {
                job.Delete(new DeleteJobOptions()
                {
                    Force = true
                });
            }
            else
            {
                job.Delete();
            }

            Console.WriteLine("The job was successfully removed.");
            manager.Disconnect();
        }

        /// <summary>
        /// Implements get print attachments command.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        /// <param name="mode">Get print attachments mode.</param>
        static void GetPrintAttachments(CommandLine commandLine, GetPrintAttachmentsMode mode)
        {
            var manager = ConnectToManager(commandLine);
            var queue = GetNamedQueue(manager, commandLine.Queue);
            var job = GetNamedJob(queue, commandLine.Job);
            // Only jobs that have a Print task have attachments; the first such task is used.
            var jobTask = job.Tasks.FirstOrDefault(t => t.Type == JobTaskType.Print);

            if (jobTask == null)
            {
                throw new InvalidOperationException("Not a print job.");
            }

            Console.WriteLine("Getting \"{0}\" print attachments...", job.Name);

            JobTaskAttachmentCollection attachments;

            switch (mode)
            {
                case GetPrintAttachmentsMode.Peek:

                    attachments = jobTask.PeekAttachments();
                    break;

                case GetPrintAttachmentsMode.Get:

                    attachments = jobTask.GetAttachments();
                    break;

                default:

                    attachments = jobTask.GetAttachmentsAsync();
                    break;
            }

            Console.WriteLine("Available: {0}", attachments.Available);
            Console.WriteLine("Complete: {0}", attachments.Complete);

            if (attachments.LogEntries.Any())
            {
                Console.WriteLine("Log:");

                // Log entries are shown in Index order. Each entry's sensor values are read in the
                // same order as its descriptions, so values[i] belongs to descriptions[i].
                foreach (var entry in attachments.LogEntries.OrderBy(e => e.Index))
                {
                    Console.WriteLine("  {0} at {1}: {2}", entry.Type, entry.Time, entry.Message);

                    SensorDescription[] descriptions = entry.GetSensors().ToArray();
                    object[] values = entry.GetSensorValues(descriptions.Select(s => s.Id)).ToArray();

                    for (int i = 0; i < descriptions.Length; i++)
                    {
                        Console.WriteLine("    {0} = {1}", descriptions[i].Id, values[i]);
                    }
                }
            }
            else
            {
                Console.WriteLine("NOTE: No log.");
            }

            if (attachments.Attachments.Any())
            {
                int totalAttachmentsFound = 0;
                int totalAttachmentsRetrieved = 0;
                long totalBytesRetrieved = 0;
                // Only attachments whose availability is Yes are listed and downloaded; No and
                // Pending both count as unavailable.
                var availableAttachments = attachments.Attachments.Where(a => a.Available == YesNoPending.Yes);

                if (availableAttachments.Any())
                {
                    Console.WriteLine("Attachments:");

                    // CreateNew makes File.Open throw if the target file already exists;
                    // -overwrite switches to Create, which replaces it.
                    FileMode fileMode = commandLine.Overwrite ? FileMode.Create : FileMode.CreateNew;

                    foreach (JobTaskAttachment attachment in availableAttachments)
                    {
                        Console.WriteLine("  {0} of {1:N0} byte(s)", attachment.Name, attachment.Size);

                        // Without -outputDirectory the attachments are only listed, but they are
                        // still counted as retrieved below.
                        if (commandLine.OutputDirectory != null)
                        {
                            string fileName = GetAttachmentFileName(commandLine.OutputDirectory, attachment.Name);
                            Stream sourceStream;
                            Stream targetStream;

                            // Creates any subfolders that an attachment name contains before the
                            // file is opened.
                            Directory.CreateDirectory(Path.GetDirectoryName(fileName));

                            // The target is opened for writing with delete sharing, and both
                            // streams are closed when the copy finishes.
                            using (targetStream = File.Open(fileName, fileMode, FileAccess.Write, FileShare.Delete))
                            {
                                using (sourceStream = attachment.OpenRead())
                                {
                                    sourceStream.CopyTo(targetStream);
                                }
                            }
                        }

                        ++totalAttachmentsRetrieved;
                        totalBytesRetrieved += attachment.Size;
                        ++totalAttachmentsFound;
                    }
                }

                var notAvailableAttachments = attachments.Attachments.Where(a => a.Available != YesNoPending.Yes);

                if (notAvailableAttachments.Any())
                {
                    Console.WriteLine("Unavailable attachments:");

                    foreach (JobTaskAttachment attachment in notAvailableAttachments)
                    {
                        Console.WriteLine("  {0}", attachment.Name);
                        ++totalAttachmentsFound;
                    }
                }

                // Found counts available and unavailable attachments; bytes count only the
                // available ones.
                Console.WriteLine("Retrieved {0:N0} out of {1:N0} attachment(s) occupying {2:N0} byte(s).", totalAttachmentsRetrieved, totalAttachmentsFound, totalBytesRetrieved);
            }
            else
            {
                Console.WriteLine("NOTE: No attachments.");
            }
        }
        /// <summary>
        /// Resolves the local file name of an attachment within the output directory.
        /// </summary>
        /// <param name="outputDirectory">The output directory.</param>
        /// <param name="attachmentName">The attachment name.</param>
        /// <returns>The full local file name of the attachment.</returns>
        static string GetAttachmentFileName(string outputDirectory, string attachmentName)
        {
            // An empty directory means the current directory. Example: "out" with current
            // directory C:\w gives C:\w\out and the prefix C:\w\out\.
            string baseDirectory = Path.GetFullPath(outputDirectory.Length != 0 ? outputDirectory : ".");
            string basePrefix = baseDirectory.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            // GetFullPath resolves ".." segments, so with the example above "..\x.bin" becomes
            // C:\w\x.bin.
            string fileName = Path.GetFullPath(Path.Combine(baseDirectory, attachmentName));

            // The resolved path must start with the directory prefix, ignoring case; otherwise
            // this throws. C:\w\x.bin does not start with C:\w\out\, so it is rejected.
            if (!fileName.StartsWith(basePrefix, StringComparison.OrdinalIgnoreCase))
            {
                throw new InvalidOperationException(String.Format(CultureInfo.CurrentCulture, "Attachment name \"{0}\" points outside the output directory.", attachmentName));
            }

            return fileName;
        }
        /// <summary>
        /// Implements get print information command.
        /// </summary>
        /// <param name="commandLine">Parsed command line.</param>
        /// <param name="mode">Get print information mode.</param>
        static void GetPrintInformation(CommandLine commandLine, GetPrintInformationMode mode)
        {
            var manager = ConnectToManager(commandLine);
            var queue = GetNamedQueue(manager, commandLine.Queue);
            var job = GetNamedJob(queue, commandLine.Job);
            var jobTask = job.Tasks.FirstOrDefault(t => t.Type == JobTaskType.Print);

            if (jobTask == null)
            {
                throw new InvalidOperationException("Not a print job.");
            }

            Console.WriteLine("Retrieving \"{0}\" print information...", job.Name);

            JobPrintTaskLog log;

            switch (mode)
            {
                case GetPrintInformationMode.Peek:

                    // Each mode's result is cast to JobPrintTaskLog, so a log of another type
                    // throws InvalidCastException.
                    log = (JobPrintTaskLog) jobTask.PeekLog();
                    break;

                case GetPrintInformationMode.Get:
        
                    log = (JobPrintTaskLog) jobTask.GetLog();
                    break;

                default:

                    log = (JobPrintTaskLog) jobTask.GetLogAsync();
                    break;
            }

            Console.WriteLine("Available: {0}", log.Available);
            Console.WriteLine("Complete: {0}", log.Complete);

            // Layer, sensor and entry counts are printed only once the log is complete.
            if (log.Complete == YesNoPending.Yes)
            {
                Console.WriteLine("Printed layers: {0}", log.GetPrintedLayers().Count());
                Console.WriteLine("Sensors: {0}", log.GetSensors().Count());
                Console.WriteLine("Log entries: {0}", log.GetLogEntries().Count());
            }

            if (log.GetLogEntries().Any())
            {
                Console.WriteLine("Log:");

                foreach (var entry in log.GetLogEntries())
                {
                    Console.WriteLine("  {0} at {1}: {2}", entry.Type, entry.Time, entry.Message);
                }
            }
        }

        /// <summary>
        /// This is the main program entry point.
        /// </summary>
        static int Main(string[] args)
        {
            try
            {
                // Errors while parsing the command line are also caught below.
                var commandLine = new CommandLine(args);

                // -nologo marks the banner as already shown, so ShowBanner prints nothing.
                _bannerShown = commandLine.NoLogo;
                ShowBanner();
                ExecuteCommand(commandLine);
            }
            catch (Exception e)
            {
                // If the failure came before the flag was set, or the banner is otherwise still
                // unshown, it is printed before the error.
                ShowBanner();

                // The message shows the innermost base exception, for example the cause wrapped
                // inside a task exception.
                Exception unwrappedException = TaskHelper.GetBaseException(e);

                Console.WriteLine("ERROR: {0}: {1}", unwrappedException.GetType().Name, unwrappedException.Message);

                // The exit code is the HRESULT of the caught exception itself, not of the
                // unwrapped one; success returns 0.
                return Marshal.GetHRForException(e);
            }

            return 0;
        }
        #endregion

        #region Types
        /// <summary>
        /// Selects how GetPrintAttachments fetches attachments: peek from the peek command, and Get
        /// or GetAsync depending on -wait.
        /// </summary>
        enum GetPrintAttachmentsMode
        {
            /// <summary>
            /// Peeks for print attachments.
            /// </summary>
            Peek,
            /// <summary>
            /// Gets print attachments.
            /// </summary>
            Get,
            /// <summary>
            /// Asynchronously gets print attachments.
            /// </summary>
            GetAsync
        }
        /// <summary>
        /// Selects how GetPrintInformation reads the print log, chosen the same way as the
        /// attachment mode.
        /// </summary>
        enum GetPrintInformationMode
        {
            /// <summary>
            /// Peeks for print information.
            /// </summary>
            Peek,
            /// <summary>
            /// Gets print information.
            /// </summary>
            Get,
            /// <summary>
            /// Asynchronously gets print information.
            /// </summary>
            GetAsync
        }
        #endregion

        #region Members
        /// <summary>
        /// Specifies whether banner was shown.
        /// </summary>
        static bool _bannerShown;
        #endregion
    }
}
