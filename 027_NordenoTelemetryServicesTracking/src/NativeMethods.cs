/*
 * Reports the installed physical memory in kilobytes. On Windows it asks kernel32, and elsewhere
 * it reads the MemTotal line of /proc/meminfo, returning false when there is no file, no such line
 * or no number.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace Nordeno.TelemetryServices.Tracking
{
    internal static class NativeMethods
    {
        [DllImport("kernel32.dll", EntryPoint = "GetPhysicallyInstalledSystemMemory")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetPhysicallyInstalledSystemMemoryWin32(out long totalMemoryInKilobytes);

        public static bool GetPhysicallyInstalledSystemMemory(out long totalMemoryInKilobytes)
        {
            if (Environment.OSVersion.Platform == PlatformID.Win32NT)
                return GetPhysicallyInstalledSystemMemoryWin32(out totalMemoryInKilobytes);

            // Without kernel32 (Mono on Unix) the kernel tells it as "MemTotal:  <n> kB".
            totalMemoryInKilobytes = 0;
            var line = File.Exists("/proc/meminfo") ? File.ReadLines("/proc/meminfo").FirstOrDefault(l => l.StartsWith("MemTotal:", StringComparison.Ordinal)) : null;
            // Splitting "MemTotal:   16384 kB" on spaces with empty entries removed gives
            // "MemTotal:", "16384" and "kB", so index 1 is the number. A failed parse returns
            // false with the value set to 0.
            return line != null && long.TryParse(line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)[1], out totalMemoryInKilobytes);
        }
    }
}
