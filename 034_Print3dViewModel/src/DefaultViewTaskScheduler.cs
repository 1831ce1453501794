using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Nordeno.Threading;

namespace Print3dViewModel
{
	/// <summary>
	/// The task scheduler of a view: runs the tasks on the thread pool, reports their status and errors on the
	/// view's thread, and lets the view's close cancel them and wait for them (see <see cref="ViewTaskRunOptions"/>).
	/// </summary>
	sealed class DefaultViewTaskScheduler : IViewTaskScheduler, IDisposable
	{
		private readonly IView _view;
		private readonly CancellationToken _viewClosing;
		private readonly object _lock = new object();
		private readonly HashSet<Task> _closeWaitsFor = new HashSet<Task>();
		private int _reportedCount;
		private bool _disposed;

		public DefaultViewTaskScheduler(IView view, CancellationToken viewClosing)
		{
			_view = view;
			_viewClosing = viewClosing;
		}

		public event EventHandler<ViewTaskStatusChangedEventArgs> TaskStatusChanged;

		public Task Run(Action<CancellationToken, object> action, object userData, CancellationToken cancellationToken,
		                ViewTaskRunOptions options)
		{
			bool background = options.HasFlag(ViewTaskRunOptions.BackgroundExecution);
			bool reported = !background || options.HasFlag(ViewTaskRunOptions.TrackBusyIndicator);
			bool completesDuringShutdown = options.HasFlag(ViewTaskRunOptions.AllowCompletionDuringShutdown);
			bool canceledOnClose = (!background || options.HasFlag(ViewTaskRunOptions.Cancelable)) && !completesDuringShutdown;

			var tokenSource = canceledOnClose
				? CancellationTokenSource.CreateLinkedTokenSource(_viewClosing, cancellationToken)
				: CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
			if (reported)
			{
				Interlocked.Increment(ref _reportedCount);
				Report(ViewTaskStatus.Running, userData, options);
			}

			Task task = Task.Run(() => action(tokenSource.Token, userData), tokenSource.Token);
			Task completion = task.ContinueWith(t =>
			{
				tokenSource.Dispose();
				bool canceled = t.IsCanceled || TaskHelper.SolelyOperationCanceledException(t.Exception);
				if (t.IsFaulted && !canceled && !_disposed)
					_view.RunAsync(() => _view.HandleError(t.Exception));
				if (reported)
				{
					Report(canceled ? ViewTaskStatus.Canceled : t.IsFaulted ? ViewTaskStatus.Faulted : ViewTaskStatus.RanToCompletion,
					       userData, options);
					if (Interlocked.Decrement(ref _reportedCount) == 0)
						Report(ViewTaskStatus.Idle, null, ViewTaskRunOptions.None);
				}
			}, TaskScheduler.Default);

			if (canceledOnClose || completesDuringShutdown)
			{
				lock (_lock)
					_closeWaitsFor.Add(completion);
				completion.ContinueWith(c =>
				{
					lock (_lock)
						_closeWaitsFor.Remove(completion);
				}, TaskScheduler.Default);
			}
			return task;
		}

		/// <summary>
		/// Completes when the tasks that the view's close cancels or lets complete are done.
		/// </summary>
		public Task StopAsync()
		{
			lock (_lock)
				return Task.WhenAll(_closeWaitsFor.ToArray());
		}

		/// <summary>
		/// Stops reporting to the view: the background tasks that outlive it report to nobody.
		/// </summary>
		public void Dispose()
		{
			_disposed = true;
			TaskStatusChanged = null;
		}

		private void Report(ViewTaskStatus status, object userData, ViewTaskRunOptions options)
		{
			if (!_disposed)
				_view.RunAsync(() => TaskStatusChanged?.Invoke(this, new ViewTaskStatusChangedEventArgs(status, userData, options)));
		}
	}
}
