using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Zendeno.ControlLibrary
{
    [Description("Relates a window to an owner window given by its handle, which may belong to another process")]
    public static class InterProcessWindowModality
    {
        public enum WindowRelation
        {
            /// <summary>
            /// The window is a dialog of the owner: it stays above the owner, which is disabled while the window is open.
            /// </summary>
            Parent,

            /// <summary>
            /// The window stays above the owner and is centered on it; the owner stays usable.
            /// </summary>
            TransientStickyOwner,
        }

        /// <summary>
        /// Gets the window's handle, creating it if the window has not been shown yet.
        /// </summary>
        public static IntPtr GetWindowHandle(Window window)
        {
            return new WindowInteropHelper(window).EnsureHandle();
        }

        public static void SetWindowRelation(Window window, IntPtr ownerWindowHandle, WindowRelation relation)
        {
            if (ownerWindowHandle == IntPtr.Zero)
            {
                return;
            }

            new WindowInteropHelper(window).Owner = ownerWindowHandle;
            window.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            window.ShowInTaskbar = false;

            if (relation == WindowRelation.Parent)
            {
                // ShowDialog disables only the windows of its own thread: the owner may be in another process
                window.SourceInitialized += (s, e) => EnableWindow(ownerWindowHandle, false);
                window.Closed += (s, e) => EnableWindow(ownerWindowHandle, true);
            }
        }

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool EnableWindow(IntPtr hWnd, [MarshalAs(UnmanagedType.Bool)] bool enable);
    }
}
