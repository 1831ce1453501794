using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Windows;
using System.Windows.Interop;

namespace Print3dViewModel
{
    [Description("Application-wide UI helpers: UI culture, shared resources, error messages")]
    public sealed class ApplicationHelper : IDisposable
    {
        private static ResourceDictionary _libraryResources;
        private Window _handleOwner;

        public static ApplicationHelper Instance { get; } = new ApplicationHelper();

        /// <summary>
        /// The culture the application's UI is shown in: the one the application set for all its threads, else the current thread's.
        /// </summary>
        public static CultureInfo CurrentUICulture => CultureInfo.DefaultThreadCurrentUICulture ?? CultureInfo.CurrentUICulture;

        /// <summary>
        /// Finds a resource in the application's resources, else in this library's (Themes/Generic.xaml).
        /// </summary>
        public static object FindResource(object resourceKey)
        {
            var resource = Application.Current?.TryFindResource(resourceKey);
            if (resource == null)
            {
                if (_libraryResources == null)
                {
                    _libraryResources = new ResourceDictionary { Source = new Uri("/BPS.UI.Controls;component/Themes/Generic.xaml", UriKind.Relative) };
                }
                resource = _libraryResources[resourceKey];
            }
            return resource;
        }

        public void ShowError(Window owner, string message)
        {
            Xceed.Wpf.Toolkit.MessageBox.Show(owner, message, owner.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Shows the error as a dialog of the window with the given handle, which may belong to another process.
        /// </summary>
        public void ShowError(IntPtr ownerWindowHandle, string message)
        {
            if (_handleOwner == null || new WindowInteropHelper(_handleOwner).Owner != ownerWindowHandle)
            {
                _handleOwner?.Close();
                // an invisible window owned by that handle owns the message box
                _handleOwner = new Window
                {
                    Title = Assembly.GetEntryAssembly()?.GetName().Name ?? string.Empty,
                    WindowStyle = WindowStyle.None,
                    AllowsTransparency = true,
                    Opacity = 0,
                    ShowInTaskbar = false,
                    ShowActivated = false,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner,
                    Width = 0,
                    Height = 0
                };
                new WindowInteropHelper(_handleOwner).Owner = ownerWindowHandle;
                _handleOwner.Show();
            }
            ShowError(_handleOwner, message);
        }

        public void Dispose()
        {
            _handleOwner?.Close();
            _handleOwner = null;
        }
    }
}
