using System.Configuration;

namespace Print3dManager
{
    /// <summary>
    /// The user's settings of the main window, saved when it closes.
    /// </summary>
    internal sealed class MainWindowSettings : ApplicationSettingsBase
    {
        public static MainWindowSettings Default { get; } = (MainWindowSettings)Synchronized(new MainWindowSettings());
    }
}
