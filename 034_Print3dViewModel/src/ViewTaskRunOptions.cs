using System;

namespace Print3dViewModel
{
	/// <summary>
	/// How a view task is run.
	/// </summary>
	[Flags]
	public enum ViewTaskRunOptions
	{
		/// <summary>A task of the view: reported, the view's close cancels it and waits for it.</summary>
		None = 0,

		/// <summary>Runs beside the view's tasks: not reported, the view's close neither cancels it nor waits for it.</summary>
		BackgroundExecution = 1,

		/// <summary>With <see cref="BackgroundExecution"/>: the view's close cancels it and waits for it.</summary>
		Cancelable = 2,

		/// <summary>The view's close does not cancel it, but waits until it completes.</summary>
		AllowCompletionDuringShutdown = 4,

		/// <summary>Reported (keeps the view busy) even with <see cref="BackgroundExecution"/>.</summary>
		TrackBusyIndicator = 8,

		/// <summary>Reported with this option, so the view shows no progress bar for it.</summary>
		HideProgressBar = 16,

		/// <summary>An elevated operation, which cannot be canceled: it keeps the view busy and completes during shutdown.</summary>
		RunElevated = AllowCompletionDuringShutdown | TrackBusyIndicator
	}
}
