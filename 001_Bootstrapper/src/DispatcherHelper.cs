using System;
using System.Windows.Threading;

namespace Bootstrapper
{
    /// <summary>
    /// Runs actions on the UI thread: the thread that called <see cref="Initialize"/>; the engine raises its events on its own thread.
    /// </summary>
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        public static void Initialize() => UIDispatcher = Dispatcher.CurrentDispatcher;

        public static void CheckInvokeOnUI(Action action)
        {
            if (UIDispatcher.CheckAccess())
                action();
            else
                UIDispatcher.Invoke(action);
        }

        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (UIDispatcher.CheckAccess())
                action();
            else
                UIDispatcher.BeginInvoke(action);
        }

        public static void EnsureUIThread() => UIDispatcher.VerifyAccess();
    }
}
