using System;
using System.Threading;
using System.Threading.Tasks;

namespace Print3dViewModel
{
	/// <summary>
	/// Runs the background tasks of a view and reports their status on the view's thread.
	/// </summary>
	public interface IViewTaskScheduler
	{
		/// <summary>
		/// Raised on the view's thread when a reported task starts or ends, and when no reported task runs any more.
		/// </summary>
		event EventHandler<ViewTaskStatusChangedEventArgs> TaskStatusChanged;

		/// <summary>
		/// Runs an action in the background; an error it throws is reported through the view.
		/// </summary>
		/// <param name="action">The action, called with the task's cancellation token and <paramref name="userData"/>.</param>
		/// <param name="userData">Data passed to the action and to the <see cref="TaskStatusChanged"/> handlers.</param>
		/// <param name="cancellationToken">Cancels the task besides the view's close.</param>
		/// <param name="options">How the task is run.</param>
		/// <returns>The task.</returns>
		Task Run(Action<CancellationToken, object> action, object userData, CancellationToken cancellationToken,
		         ViewTaskRunOptions options);
	}
}
