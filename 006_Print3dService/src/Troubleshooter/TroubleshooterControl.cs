/*
 * Defines the launch options for Troubleshooter.exe and starts it from this assembly's directory.
 * The options are serialized into command-line arguments and handed to ApplicationLauncher, and
 * the started process parses them back with LaunchOptionsFromArguments.
 */
namespace Troubleshooter
{
	using Nordeno.Reflection;
	using Nordeno.Text;
	using Print3dService;
	using System.Collections.Generic;
	using System.IO;

	/// <summary>
	/// Elevated and WaitForCompletion have no StartupArgument attribute, so they only steer the
	/// launch and never appear in the arguments.
	/// </summary>
	public struct TroubleshooterLaunchOptions
	{
		[StartupArgument]
		public TroubleshooterLaunchMode LaunchMode { get; set; }
		[StartupArgument]
		public System.IntPtr OwnerWindowHandle { get; set; }
		public bool Elevated { get; set; }
		[StartupArgument]
		public string TelemetrySessionId { get; set; }
		public bool WaitForCompletion { get; set; }
	}

	public static class TroubleshooterControl
	{
		private static string GetTroubleshooterPath()
		{
			return Path.Combine(AssemblyHelper.GetAssemblyDirectory(typeof(TroubleshooterControl)), "Troubleshooter.exe");
		}

		public static void LaunchTroubleshooter(TroubleshooterLaunchOptions launchOptions)
		{
			var launcher = new ApplicationLauncher
			{
				FileName = GetTroubleshooterPath(),
			};
			launcher.Arguments.AddRange(ArgumentsFromLaunchOptions(launchOptions));
			launcher.Elevated = launchOptions.Elevated;
			launcher.WaitForCompletion = launchOptions.WaitForCompletion;
			// When WaitForCompletion or Elevated is set, a declined start throws
			// OperationCanceledException from here. When waiting, a nonzero exit code does too.
			launcher.Launch();
		}

		public static TroubleshooterLaunchOptions LaunchOptionsFromArguments(IEnumerable<string> args)
		{
			// Inverse of ArgumentsFromLaunchOptions, used by the started process to rebuild its
			// options.
			return StartupArgumentSerializer<TroubleshooterLaunchOptions>.Deserialize(args);
		}

		private static IEnumerable<string> ArgumentsFromLaunchOptions(TroubleshooterLaunchOptions launchOptions)
		{
			return StartupArgumentSerializer<TroubleshooterLaunchOptions>.Serialize(launchOptions);
		}
	}
}
