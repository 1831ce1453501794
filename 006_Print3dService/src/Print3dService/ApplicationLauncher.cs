/*
 * Starts a program either directly or through RunElevated.exe, building the command line from
 * Arguments. It can wait for the program to exit and then reports a nonzero exit code as
 * OperationCanceledException.
 */
namespace Print3dService
{
	using Nordeno.Reflection;
	using Nordeno.Threading;
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Diagnostics;
	using Process = System.Diagnostics.Process;
	using System.IO;
	using System.Linq;
	using Zendeno;

	internal sealed class ApplicationLauncher
	{
		public List<string> Arguments { get; } = new List<string>();
		public string FileName { get; set; }
		public bool Elevated { get; set; }
		public bool WaitForCompletion { get; set; }

		private static string GetRunElevatedPath()
		{
			return Path.Combine(AssemblyHelper.GetAssemblyDirectory(typeof(ApplicationLauncher)), "RunElevated.exe");
		}

		public void Launch()
		{
			using (var process = new Process())
			{
				if (Elevated)
				{
					process.StartInfo.FileName = GetRunElevatedPath();
					// The target path goes first, followed by the original arguments, so the
					// helper receives the program and its arguments together.
					process.StartInfo.Arguments = CommandLine.Compose(new[] { FileName }.Concat(Arguments));
				}
				else
				{
					process.StartInfo.FileName = FileName;
					process.StartInfo.Arguments = CommandLine.Compose(Arguments);
				}
				try
				{
					process.Start();
				}
				catch (Win32Exception e)
				{
					// Any other start failure is rethrown unchanged.
					if (e.NativeErrorCode != 1223 /* ERROR_CANCELLED */)
						throw;
					
					// A cancelled start is ignored only for non-elevated launches that do not
					// wait; otherwise the caller gets OperationCanceledException.
					if (WaitForCompletion || Elevated)
						throw new OperationCanceledException(TaskHelper.GetBaseException(e).Message, e);
				}
				// A swallowed cancellation only reaches here with WaitForCompletion false, so the
				// code never waits on a process that did not start.
				if (WaitForCompletion)
				{
					process.WaitForExit();
					if (process.ExitCode != 0)
						throw new OperationCanceledException();
				}
			}
		}
	}
}
