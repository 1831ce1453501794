using System;
using System.Windows;

namespace Print3dViewModel
{
	/// <summary>
	/// The options for <see cref="ViewFactory.CreateDefaultView"/>.
	/// </summary>
	public sealed class CreateViewOptions
	{
		/// <summary>The window of the view, if it has one in this process.</summary>
		public Window Window { get; set; }

		/// <summary>The handle of the view's window when <see cref="Window"/> is not set (e.g. a window of another process).</summary>
		public IntPtr WindowHandle { get; set; }

		/// <summary>Reports the errors when the view has no window; returns <c>true</c> when it reported the error.</summary>
		public Func<Exception, bool> FallbackErrorHandler { get; set; }

		public string ServerHost { get; set; }

		public int ServerPort { get; set; }

		public Zendeno.Telemetry.ITelemetryService Telemetry { get; set; }

		/// <summary>Shows the errors; <see cref="Print3dViewModel.ApplicationHelper.Instance"/> when not set.</summary>
		public ApplicationHelper ApplicationHelper { get; set; }
	}
}
