/*
 * Runs an action no more often than once per Delay on the current dispatcher. Schedule cancels any
 * pending retry and checks again. Dispose cancels the retry.
 */
using System;
using System.Diagnostics;
using System.Windows.Threading;

namespace Print3dViewModel
{
	public sealed class DefferedViewModelUpdater : IDisposable
	{
		private readonly Action _action;
		private DispatcherOperation _dispatcherOperation;
		private readonly Stopwatch _timer = new Stopwatch();

		public DefferedViewModelUpdater(Action action)
		{
			_action = action;
			_timer.Start();
		}

		public void Dispose()
		{
			_dispatcherOperation?.Abort();
		}

		private void ExecuteAction()
		{
			if (_timer.Elapsed < Delay)
			{
				// Until Delay has passed since construction or the last run, the check re-queues
				// itself at Background priority, so it polls whenever the dispatcher is idle.
				_dispatcherOperation = Dispatcher.CurrentDispatcher.InvokeAsync(ExecuteAction, DispatcherPriority.Background);
				return;
			}

			_timer.Restart();
			_action();
		}

		public TimeSpan Delay { get; set; }

		public void Schedule()
		{
			_dispatcherOperation?.Abort();
			ExecuteAction();
		}
	}
}
