/*
 * Binds view-model code to one WPF dispatcher and the window it owns. It supplies thread checks,
 * error display, posting of actions to the UI thread, and a task scheduler tied to a cancellation
 * token. Closing cancels that token, stops the scheduler and flushes telemetry. The caller
 * disposes the view afterwards.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using Nordeno.Threading;

using Zendeno;
using Zendeno.ControlLibrary;

namespace Print3dViewModel
{
  sealed class DefaultView : IView, IDisposable
  {
    private readonly ApplicationHelper _applicationHelper;
    private readonly IntPtr _windowHandle;
    private readonly Window _window;
    private readonly Dispatcher _dispatcher;
    private readonly Func<Exception, bool> _fallbackErrorHandler;
    private readonly string _serverHost;
    private readonly int _serverPort;
    private readonly DefaultViewTaskScheduler _taskScheduler;
    private readonly CancellationTokenSource _taskSchedulerCts = new CancellationTokenSource();
    private Task _closeTask;

    public DefaultView(CreateViewOptions options)
    {
      _applicationHelper = options.ApplicationHelper ?? ApplicationHelper.Instance;
      _window = options.Window;
      // Picks the window's own dispatcher first, then the application's, then the dispatcher of
      // the thread running this constructor, so a view with no window still has a UI thread.
      _dispatcher = _window?.Dispatcher ?? Application.Current?.Dispatcher ?? Dispatcher.CurrentDispatcher;
      _windowHandle = options.Window != null ? InterProcessWindowModality.GetWindowHandle(options.Window) : options.WindowHandle;
      _fallbackErrorHandler = options.FallbackErrorHandler;
      _serverHost = options.ServerHost;
      _serverPort = options.ServerPort;
      // The scheduler gets this view and the shared token, so cancelling in CloseAsync reaches
      // both the scheduler and the actions queued by RunAsync.
      _taskScheduler = new DefaultViewTaskScheduler(this, _taskSchedulerCts.Token);
      Telemetry = options.Telemetry;
    }

    public void Dispose()
    {
      _taskScheduler.Dispose();
      _taskSchedulerCts.Dispose();
      _closeTask?.Dispose();
      _applicationHelper.Dispose();
    }
    
    #region Implementing the IView interface

    bool IView.CheckAccess()
    {
      return _dispatcher == Dispatcher.CurrentDispatcher;
    }

    /// <summary>
    /// Must be called on the view thread. The first call builds the close task and later calls
    /// return the same task, so cancellation and the telemetry flush happen once. The token is
    /// cancelled before the scheduler is stopped, which lets pending work see the cancellation. The
    /// flush runs on the thread pool so the UI thread is not blocked.
    /// </summary>
    Task IView.CloseAsync()
    {
      this.VerifyAccess();
      if (_closeTask == null)
      {
        _taskSchedulerCts.Cancel();
        Task taskSchedulerTask = _taskScheduler.StopAsync();
        Task flushTelemetryTask = Telemetry.IsEnabled
          ? Task.Run(() => Telemetry.Tracker.Flush())
          : Task.CompletedTask;
        _closeTask = Task.WhenAll(taskSchedulerTask, flushTelemetryTask);
      }
      return _closeTask;
    }

    IntPtr IView.WindowHandle => _windowHandle;

    string IView.ServerHost => _serverHost;

    int IView.ServerPort => _serverPort;

    public Zendeno.Telemetry.ITelemetryService Telemetry { get; }

    IViewTaskScheduler IView.TaskScheduler => _taskScheduler;

    /// <summary>
    /// Shows the base exception's message over the window if there is one, otherwise over the raw
    /// handle. With neither, it defers to the fallback handler, and returns false if none was
    /// supplied.
    /// </summary>
    bool IView.HandleError(Exception e)
    {
      if (_window != null)
      {
        _applicationHelper.ShowError(_window, TaskHelper.GetBaseException(e).Message);
        return true;
      }
      if (_windowHandle != IntPtr.Zero)
      {
        _applicationHelper.ShowError(_windowHandle, TaskHelper.GetBaseException(e).Message);
        return true;
      }
      return _fallbackErrorHandler != null && _fallbackErrorHandler(e);
    }

    void IView.RunAsync(Action action)
    {
      // Queued at Normal priority with the close token, so an action still waiting when CloseAsync
      // cancels is not run.
      _dispatcher.InvokeAsync(action, DispatcherPriority.Normal, _taskSchedulerCts.Token);
    }

    #endregion
  }
}
