/*
 * Gives the per-queue Monitor lock path and starts Monitor.exe from this assembly's directory,
 * passing the queue id as its only argument, without elevation and without waiting.
 */
namespace Print3dMonitor
{
	using Nordeno.Reflection;
	using Print3dService;
	using System;
	using System.Globalization;
	using System.IO;

	public static class MonitorControl
	{
		public static string GetMonitorLockPath(Guid queueId)
		{
			// The Guid is formatted in its default hyphenated form, so each queue gets its own
			// lock file.
			return Path.Combine(Configuration.StorageDirectoryPerUser, string.Format(CultureInfo.InvariantCulture, "Monitor_{0}.pid", queueId));
		}

		private static string GetMonitorPath()
		{
			return Path.Combine(AssemblyHelper.GetAssemblyDirectory(typeof(MonitorControl)), "Monitor.exe");
		}

		public static void LaunchMonitorAsync(Guid queueId)
		{
			var launcher = new ApplicationLauncher
			{
				FileName = GetMonitorPath(),
				Arguments = { queueId.ToString() },
			};
			launcher.Launch();
		}
	}
}
