using System;
using System.Threading.Tasks;
using System.Windows;

using GalaSoft.MvvmLight;

using Nordeno.CodeMaintenance;

namespace Print3dViewModel
{
	/// <summary>
	/// Collection of view helper methods.
	/// </summary>
	public static class ViewHelper
	{
		#region Public methods

		/// <summary>
		/// Calls <see cref="IView.CheckAccess"/> and throws a <see cref="LogicErrorException"/>
		/// if it returns <c>false</c>.
		/// </summary>
		/// <param name="view">The view.</param>
		/// <exception cref="LogicErrorException">The calling thread is not a view thread.</exception>
		public static void VerifyAccess(this IView view)
		{
			if (!view.CheckAccess())
				throw new LogicErrorException("This code must be executed on a view thread.");
		}
	
    /// <summary>
		/// Executes an action when a specified <see cref="FrameworkElement"/> is loaded.
		/// </summary>
		/// <param name="frameworkElement">The <see cref="FrameworkElement"/> to watch.</param>
		/// <param name="action">The action to execute on Loaded.</param>
		public static void ExecuteOnLoadedOnce(this FrameworkElement frameworkElement, Action action)
		{
			// The holder lets the lambda refer to its own delegate, so it can unsubscribe itself
			// and the action runs at most once.
			RoutedEventHandlerHolder handlerHolder = new RoutedEventHandlerHolder();
			handlerHolder.Handler = (c, d) => 
			{
				// Detach before invoking, so an exception from action does not leave the handler
				// attached.
				frameworkElement.Loaded -= handlerHolder.Handler;
				action();
			};
			frameworkElement.Loaded += handlerHolder.Handler;
		}

		/// <summary>
		/// Adds on close event handler to the view that will view model of the window when the window is closed.
		/// </summary>
		/// <param name="window">The window where the view model will be cleaned up and the view will be closed.</param>
		/// <param name="view">The view.</param>
		public static void CleanupOnClose(this Window window, IView view)
		{
			window.Closing += (sender, e) =>
			{
				// Closing fires again when the continuation calls Close. By then the task has
				// completed, so the second pass falls through to Cleanup.
				var closeTask = view.CloseAsync();
				if (!closeTask.IsCompleted)
				{
					var application = Application.Current;
					// For the main window under OnLastWindowClose, the close is not deferred, and
					// the UI thread blocks until the view has closed.
					if (application.ShutdownMode == ShutdownMode.OnLastWindowClose && application.MainWindow == window)
        	{
						closeTask.Wait();
					}
					else
					{
						// Otherwise this close is cancelled and retried on the UI context after
						// the view's task finishes.
						closeTask.ContinueWith(
							c =>
							{
								window.Close();
							},
							TaskScheduler.FromCurrentSynchronizationContext());
						e.Cancel = true;
						return;
					}
				}

				(window.DataContext as ViewModelBase)?.Cleanup();
			};

			window.Closed += (sender, e) =>
			{
				// The empty using blocks dispose the data context and the view if they implement
				// IDisposable, and skip them otherwise.
				using (window.DataContext as IDisposable)
				using (view as IDisposable)
				{
				}
			};
		}

		#endregion

		#region Private type

		/// <summary>
		/// Class that allows the <see cref="FrameworkElement.Loaded"/> event handler to remove itself.
		/// </summary>
		private sealed class RoutedEventHandlerHolder
		{
			public RoutedEventHandler Handler;
		}
		#endregion
	}
}
