// Stand-in for GalaSoft.MvvmLight (MvvmLightLibs, which NuGet does not serve): a small replacement written from its callers.
using System;
using System.Windows.Threading;

namespace GalaSoft.MvvmLight.Threading
{
    /// <summary>
    /// Runs actions on the UI thread: the thread that called <see cref="Initialize"/> at the application's start.
    /// </summary>
    public static class DispatcherHelper
    {
        public static Dispatcher UIDispatcher { get; private set; }

        /// <summary>
        /// Makes the calling thread's dispatcher the UI dispatcher.
        /// </summary>
        public static void Initialize()
        {
            UIDispatcher = Dispatcher.CurrentDispatcher;
        }

        /// <summary>
        /// Runs <paramref name="action"/> now when called on the UI thread, else queues it there.
        /// </summary>
        public static void CheckBeginInvokeOnUI(Action action)
        {
            if (UIDispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                UIDispatcher.BeginInvoke(action);
            }
        }

        /// <summary>
        /// Queues <paramref name="action"/> on the UI thread, even when called there.
        /// </summary>
        public static DispatcherOperation RunAsync(Action action)
        {
            return UIDispatcher.BeginInvoke(action);
        }
    }
}
