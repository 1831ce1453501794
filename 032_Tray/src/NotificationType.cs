/*
 * Names the three kinds a notification can be, from information up to error.
 */
namespace Tray
{
	public enum NotificationType
	{
		Information,
		Warning,
		Error
	}
}
