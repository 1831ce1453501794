/*
 * Starts a program through the shell. A flags enum chooses whether its window is hidden and
 * whether the call blocks until the program exits.
 */
using System;
using System.Diagnostics;

namespace Bootstrapper
{
    /// <summary>
    /// The flags combine: for example 3 both hides the window and waits.
    /// </summary>
    [Flags]
    public enum ProcessLaunchOptions
    {
        None = 0,
        Hidden = 1,
        Wait = 2
    }

    /// <summary>
    /// Launches the installed tools.
    /// </summary>
    public static class ProcessLauncher
    {
        /// <summary>
        /// Starts a program.
        /// </summary>
        /// <returns>Its exit code if <see cref="ProcessLaunchOptions.Wait"/> is given, 0 otherwise.</returns>
        public static int LaunchProcess(string path, string arguments, ProcessLaunchOptions options)
        {
            var startInfo = new ProcessStartInfo(path, arguments ?? string.Empty)
            {
                UseShellExecute = true,
                WindowStyle = options.HasFlag(ProcessLaunchOptions.Hidden) ? ProcessWindowStyle.Hidden : ProcessWindowStyle.Normal
            };

            using (var process = Process.Start(startInfo))
            {
                // With UseShellExecute, Process.Start may return null when no new process is
                // started; then, as when not waiting, the result is 0.
                if (process == null || !options.HasFlag(ProcessLaunchOptions.Wait))
                    return 0;

                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
}
