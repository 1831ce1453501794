using System;
using System.Globalization;
using System.Windows.Data;

namespace Tray
{
	/// <summary>
	/// Names what a notification is about: the title of its balloon, the source column of the recent notifications.
	/// </summary>
	public sealed class NotificationSourceConverter : IValueConverter
	{
		public static string Convert(Notification notification)
		{
			switch (notification.Source)
			{
				case NotificationSource.Driver:
				case NotificationSource.Queue:
					return notification.QueueName ?? Resources.Tray.PrinterSource;
				case NotificationSource.Manager:
					return Resources.Tray.ManagerSource;
				default:
					return Resources.Tray.SystemSource;
			}
		}

		object IValueConverter.Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return value is Notification notification ? Convert(notification) : null;
		}

		object IValueConverter.ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
