/*
 * Starts the Manager and Tray executables that sit beside this assembly, and keeps per-user
 * Manager settings in an XML file. Launch options are turned into command-line arguments by
 * StartupArgumentSerializer and passed to ApplicationLauncher, and the started process reads them
 * back with LaunchOptionsFromArguments. Settings load falls back to defaults. Saving writes the
 * XML with retries and a backup, and also updates the Run registry entry that starts Tray at
 * logon. A FileSystemWatcher reports changes to the settings file, and the lock-path helpers give
 * per-user .pid file paths.
 */
namespace Print3dManager
{
	using Nordeno.Reflection;
	using Microsoft.Win32;
	using System;
	using System.Collections.Generic;
	using System.Diagnostics;
	using Process = System.Diagnostics.Process;
	using System.Globalization;
	using System.IO;
	using System.Xml.Serialization;
	using Nordeno.Text;
	using System.ComponentModel;
	using Print3dService;
	using Zendeno;

	public static class ManagerControl
	{
		private const string RunRegistryKeyPath = @"Software\Microsoft\Windows\CurrentVersion\Run";
		/// <summary>
		/// Value name under the Run key that marks this program's entry; the RunOnStartup setter
		/// stores the Tray path under it.
		/// </summary>
		private const string RunRegistryValueName = "9D859732-9330-4534-955A-C4E6CD7BA12B";

		public static string GetManagerLockPath(ManagerLaunchMode launchMode)
		{
			// One lock file per launch mode, with the enum's formatted name placed in the file
			// name between "Manager" and ".pid".
			return Path.Combine(Configuration.StorageDirectoryPerUser, string.Format(CultureInfo.InvariantCulture, "Manager{0}.pid", launchMode));
		}

		private static string GetManagerPath()
		{
			return Path.Combine(AssemblyHelper.GetAssemblyDirectory(typeof(ManagerControl)), "Manager.exe");
		}

		public static void LaunchManagerAsync()
		{
			// Default options leave Elevated and WaitForCompletion false, so the launcher starts
			// Manager directly and returns without waiting.
			LaunchManager(new ManagerLaunchOptions());
		}

		public static void LaunchManager(ManagerLaunchOptions launchOptions)
		{
			var launcher = new ApplicationLauncher
			{
				FileName = GetManagerPath(),
			};
			// Elevated and WaitForCompletion carry no StartupArgument attribute; they are copied
			// onto the launcher to control how the process starts rather than being passed to it.
			launcher.Arguments.AddRange(ArgumentsFromLaunchOptions(launchOptions));
			launcher.Elevated = launchOptions.Elevated;
			launcher.WaitForCompletion = launchOptions.WaitForCompletion;
			launcher.Launch();
		}

		public static ManagerLaunchOptions LaunchOptionsFromArguments(IEnumerable<string> args)
		{
			// Inverse of ArgumentsFromLaunchOptions, used by the started process to rebuild the
			// options it was given.
			return StartupArgumentSerializer<ManagerLaunchOptions>.Deserialize(args);
		}

		private static IEnumerable<string> ArgumentsFromLaunchOptions(ManagerLaunchOptions launchOptions)
		{
			return StartupArgumentSerializer<ManagerLaunchOptions>.Serialize(launchOptions);
		}

		private static string GetUserSettingsPath()
		{
			return Path.Combine(Configuration.StorageDirectoryPerUser, "ManagerSettings.xml");
		}

		private static ManagerUserSettings GetDefaultUserSettings()
		{
			return new ManagerUserSettings
			{
				ShowTrayIcon = true,
				ShowPrinterNotifications = true,
				ShowJobNotifications = true,
				NotificationLevel = TrayNotificationLevel.Information,
				ShowHiddenJobs = false,
			};
		}

		public static ManagerUserSettings LoadUserSettings()
		{
			// These defaults are returned when the file is absent, disappears between retries, or
			// keeps failing with IOException.
			var settings = GetDefaultUserSettings();
			var path = GetUserSettingsPath();
			var attempts = 0;
			// Existence is rechecked on every retry, and only IOException is retried; any other
			// exception propagates. With ReplaceFileAttempts 3, the loop makes three loads and two
			// sleeps, then gives up and keeps the defaults.
			while (File.Exists(path))
			{
				try
				{
					settings = XmlSerialization.LoadObjectFromXmlFile<ManagerUserSettings>(path);
					break;
				}
				catch (IOException e)
				{
					Trace.TraceWarning("Error loading Manager settings: {0}", e);
					if (++attempts >= Configuration.ReplaceFileAttempts)
						break;
					System.Threading.Thread.Sleep(Configuration.ReplaceFileAttemptDelay);
				}
			}
			return settings;
		}

		public static void SaveUserSettings(ManagerUserSettings settings)
		{
			// The registry is updated before the file is written, so a failed write still leaves
			// the Run entry changed.
			RunOnStartup = settings.RunOnStartup;

			var path = GetUserSettingsPath();
			var options = new XmlSerialization.SaveToFileOptions
			{
				AttemptDelay = Configuration.ReplaceFileAttemptDelay,
				Attempts = Configuration.ReplaceFileAttempts,
				CreateBackup = true,
				FlushToDisk = true,
			};
			// Uses the same attempt count and delay that LoadUserSettings retries with.
			XmlSerialization.SaveObjectToXmlFile(path, settings, options);

			// Tray is started on every save where RunOnStartup is true, not only when the value
			// changes.
			if (settings.RunOnStartup)
				Process.Start(GetTrayPath());
		}

		public static IDisposable CreateUserSettingsMonitor(Action changeHandler)
		{
			var path = GetUserSettingsPath();
			// Watches only the settings file name inside the per-user storage directory.
			var watcher = new FileSystemWatcher(Path.GetDirectoryName(path), Path.GetFileName(path));
			watcher.EnableRaisingEvents = true;
			// Every event calls the handler with no arguments, so the caller must re-read the
			// file, for example through LoadUserSettings.
			watcher.Changed += (sender, e) => changeHandler();
			watcher.Created += (sender, e) => changeHandler();
			watcher.Deleted += (sender, e) => changeHandler();
			watcher.Renamed += (sender, e) => changeHandler();
			// The caller owns the returned watcher; disposing it stops the notifications.
			return watcher;
		}

		public static string GetTrayLockPath()
		{
			return Path.Combine(Configuration.StorageDirectoryPerUser, "Tray.pid");
		}

		private static string GetTrayPath()
		{
			return Path.Combine(AssemblyHelper.GetAssemblyDirectory(typeof(ManagerControl)), "Tray.exe");
		}

		private static bool RunOnStartup
		{
			get
			{
				using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
				using (var subKey = key.OpenSubKey(RunRegistryKeyPath))
				{
					// A missing Run subkey or a missing value both read as false.
					return subKey?.GetValue(RunRegistryValueName) != null;
				}
			}
			set
			{
				using (var key = RegistryKey.OpenBaseKey(RegistryHive.CurrentUser, RegistryView.Registry64))
				using (var subKey = key.CreateSubKey(RunRegistryKeyPath))
				{
					if (value)
						subKey.SetValue(RunRegistryValueName, GetTrayPath());
					else
						subKey.DeleteValue(RunRegistryValueName, throwOnMissingValue: false);
				}
			}
		}
	}

	public struct ManagerLaunchOptions
	{
		[StartupArgument]
		public string Host { get; set; }
		[StartupArgument]
		public int? Port { get; set; }
		[StartupArgument]
		public ManagerLaunchMode LaunchMode { get; set; }
		[StartupArgument]
		public System.IntPtr OwnerWindowHandle { get; set; }
		[StartupArgument]
		public System.Guid Driver { get; set; }
		public bool WaitForCompletion { get; set; }
		[StartupArgument]
		public ManagerInstanceMode InstanceMode { get; set; }
		[StartupArgument]
		public string TelemetrySessionId { get; set; }
		public bool Elevated { get; set; }
		[StartupArgument]
		public object Data { get; set; }
	}

	public struct ManagerUserSettings
	{
		public bool ShowTrayIcon { get; set; }
		[XmlIgnore]
		public bool RunOnStartup => ShowTrayIcon || NotificationLevel != TrayNotificationLevel.None;
		public bool ShowPrinterNotifications { get; set; }
		public bool ShowJobNotifications { get; set; }
		[XmlIgnore]
		public TrayNotificationLevel NotificationLevel
		{
			// The level is persisted as NotificationLevelInt, and any integer read from the XML is
			// cast to the enum, even one the enum does not define.
			get { unchecked { return (TrayNotificationLevel)NotificationLevelInt; } }
			set { unchecked { NotificationLevelInt = (int)value; } }
		}
		/// <summary>
		/// Wrapper for <see cref="NotificationLevel"/> which is a requirement of the XML serializer.
		/// </summary>
		[XmlElement(ElementName = "NotificationLevel")]
		[EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
		public int NotificationLevelInt { get; set; }
		public bool ShowHiddenJobs { get; set; }
	}
}
