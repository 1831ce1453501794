using System.Configuration;

namespace Print3dManager
{
    /// <summary>
    /// The user's settings of the add-printer window, saved when it closes.
    /// </summary>
    internal sealed class WindowAddSettings : ApplicationSettingsBase
    {
        public static WindowAddSettings Default { get; } = (WindowAddSettings)Synchronized(new WindowAddSettings());
    }
}
