/*
 * Holds a driver host's startup settings and converts them to and from command-line switches.
 * FromArguments walks the array and matches each switch with CommandLine.MatchParameter. It reads
 * each switch's values by advancing the shared index. ToArguments writes the settings back under
 * the same switch names. ToString joins that array with CommandLine.Compose.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zendeno;

namespace DriverHost
{
    public class ExecutionContext
    {
        public ExecutionContext()
        {
            // Starting empty rather than null lets ToArguments leave out -culture when no culture
            // was given.
            this.CultureName = string.Empty;
        }

        public bool Monitor { get; set; }

        public Guid HostId { get; set; }

        public int Port { get; set; }

        public int CallbackPort { get; set; }

        public string LogPath { get; set; }

        public string LogMutexName { get; set; }

        public LogDestinations LogDestinations { get; set; }

        public bool LogFlushToDisk { get; set; }

        public string ApiVersion { get; set; }

        public Guid DeviceId { get; set; }

        public Guid DeviceModelId { get; set; }

        public string CultureName { get; set; }

        /// <summary>
        /// Parsing fails in these cases: a switch lacks its value, because args[++i] runs past the
        /// end; a Guid or integer is malformed; or no -drive or -monitor switch set DeviceId.
        /// Unknown switches go to CommandLine.ThrowBadArgument.
        /// </summary>
        public static ExecutionContext FromArguments(string[] args)
        {
            ExecutionContext context = new ExecutionContext();

            for (var i = 0; i < args.Length; i++)
            {
                if (CommandLine.MatchParameter(args[i], "culture"))
                {
                    // The pre-increment consumes the value, so the loop's own i++ lands on the
                    // next switch.
                    context.CultureName = args[++i];
                    continue;
                }

                if (CommandLine.MatchParameter(args[i], "drive"))
                {
                    context.DeviceId = new Guid(args[++i]);
                    // -drive and -monitor both set DeviceId, so whichever appears last decides
                    // Monitor.
                    context.Monitor = false;
                    continue;
                }

                if (CommandLine.MatchParameter(args[i], "host"))
                {
                    context.HostId = new Guid(args[++i]);
                    continue;
                }

                if (CommandLine.MatchParameter(args[i], "log"))
                {
                    context.LogPath = args[++i];
                    context.LogMutexName = args[++i];
                    // -log always takes three values: a path, a mutex name and an integer for
                    // LogDestinations.
                    context.LogDestinations = (LogDestinations)int.Parse(args[++i], CultureInfo.InvariantCulture);

                    // The flush flag is optional. It is taken only if the next argument parses as
                    // a bool. For example, "-log p m 3 True -port 5" sets it and resumes at -port.
                    // With "-log p m 3 -port 5", "-port" fails TryParse and the flag stays false.
                    if (((i + 1) < args.Length) && bool.TryParse(args[i + 1], out var flushToDisk))
                    {
                        context.LogFlushToDisk = flushToDisk;
                        ++i;
                    }

                    continue;
                }

                if (CommandLine.MatchParameter(args[i], "model"))
                {
                    context.DeviceModelId = new Guid(args[++i]);
                    continue;
                }

                if (CommandLine.MatchParameter(args[i], "monitor"))
                {
                    context.DeviceId = new Guid(args[++i]);
                    context.Monitor = true;
                    continue;
                }

                if (CommandLine.MatchParameter(args[i], "port"))
                {
                    context.Port = int.Parse(args[++i], CultureInfo.InvariantCulture);
                    continue;
                }

                if (CommandLine.MatchParameter(args[i], "callbackPort"))
                {
                    context.CallbackPort = int.Parse(args[++i], CultureInfo.InvariantCulture);
                    continue;
                }

                if (CommandLine.MatchParameter(args[i], "version"))
                {
                    context.ApiVersion = args[++i];
                    continue;
                }

                CommandLine.ThrowBadArgument(args[i]);
            }

            // DeviceId is the only setting checked here. Host, port and model default to an empty
            // Guid or zero when absent.
            if (context.DeviceId == Guid.Empty)
            {
                throw new Exception("Invalid startup arguments.");
            }

            return context;
        }

        public string[] ToArguments()
        {
            // The leading switch depends on Monitor and always carries DeviceId, which
            // FromArguments requires.
            var list = new List<string>
            {
                this.Monitor ? "-monitor" : "-drive",
                this.DeviceId.ToString()
            };

            if (!string.IsNullOrEmpty(this.ApiVersion))
            {
                list.Add("-version");
                list.Add(this.ApiVersion);
            }

            list.Add("-host");
            list.Add(this.HostId.ToString());

            list.Add("-port");
            list.Add(this.Port.ToString(CultureInfo.InvariantCulture));

            list.Add("-callbackPort");
            list.Add(this.CallbackPort.ToString(CultureInfo.InvariantCulture));

            list.Add("-model");
            list.Add(this.DeviceModelId.ToString());

            list.Add("-log");
            // A null LogPath becomes an empty string, so the values after -log keep their fixed
            // positions.
            list.Add(this.LogPath ?? string.Empty);
            list.Add(this.LogMutexName);
            list.Add(((uint)this.LogDestinations).ToString(CultureInfo.InvariantCulture));
            // bool.ToString gives "True" or "False", both of which the optional bool.TryParse step
            // in FromArguments accepts.
            list.Add(this.LogFlushToDisk.ToString());

            if (!string.IsNullOrEmpty(this.CultureName))
            {
                list.Add("-culture");
                list.Add(this.CultureName);
            }

            return list.ToArray();
        }

        public override string ToString()
        {
            return CommandLine.Compose(this.ToArguments());
        }
    }
}
