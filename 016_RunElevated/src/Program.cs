using System;
using System.Diagnostics;
using System.Linq;
namespace RunElevated
{
    static class Program
    {
        [STAThread]
        static int Main()
        {
            // Identify the client ID
            Guid clientId;
            // Element 0 is this program's own path; with no further arguments FirstOrDefault
            // yields null and TryParse fails.
            if (Guid.TryParse(Environment.GetCommandLineArgs().Skip(1).FirstOrDefault(), out clientId))
            {
                // Retrieve back the intercepted request and repeat the operation elevated.
                Nordeno.ElevationHelper.ExecuteElevated(clientId);
                return 0;
            }
            else
            {
                // Otherwise, start the requested process, wait for it to finish and return its exit code.
                var commandLine = Zendeno.CommandLine.RemoveFirstArgument(Environment.CommandLine);
                commandLine = Zendeno.CommandLine.RemoveFirstArgument(commandLine, out var filename);
                using (var p = Process.Start(filename, commandLine))
                {
                    // ExitCode can only be read once the process has exited.
                    p.WaitForExit();
                    return p.ExitCode;
                }
            }
        }
    }
}
