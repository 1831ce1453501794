/*
 * Notification levels rising from None, which is zero and so the default, to Information.
 */
namespace Print3dManager
{
    public enum TrayNotificationLevel
    {
        None,
        Error,
        Warning,
        Information,
    }
}
