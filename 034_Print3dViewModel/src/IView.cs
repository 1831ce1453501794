using System;
using System.Threading.Tasks;

namespace Print3dViewModel
{
	/// <summary>
	/// The view of a window as its view models see it: its thread, its server, its tasks and its error reporting.
	/// </summary>
	public interface IView
	{
		/// <summary>
		/// Determines whether the calling thread is the view's thread.
		/// </summary>
		bool CheckAccess();

		/// <summary>
		/// Stops the view's tasks; the returned task completes when the tasks that must complete are done.
		/// </summary>
		Task CloseAsync();

		/// <summary>
		/// The handle of the view's window (owner of the dialogs the drivers show).
		/// </summary>
		IntPtr WindowHandle { get; }

		string ServerHost { get; }

		int ServerPort { get; }

		Zendeno.Telemetry.ITelemetryService Telemetry { get; }

		IViewTaskScheduler TaskScheduler { get; }

		/// <summary>
		/// Reports an error to the user.
		/// </summary>
		/// <returns><c>true</c> if the error was reported.</returns>
		bool HandleError(Exception e);

		/// <summary>
		/// Runs an action on the view's thread, asynchronously.
		/// </summary>
		void RunAsync(Action action);
	}
}
