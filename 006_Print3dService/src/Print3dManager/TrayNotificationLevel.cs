namespace Print3dManager
{
    public enum TrayNotificationLevel
    {
        Off,
        Error,
        Warning,
        Information,
    }
}
