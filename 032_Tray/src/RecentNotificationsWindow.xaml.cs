using System.Windows;

namespace Tray
{
	/// <summary>
	/// The recent notifications of the tray (its DataContext is a <see cref="RecentNotificationsViewModel"/>).
	/// </summary>
	public partial class RecentNotificationsWindow : Window
	{
		public RecentNotificationsWindow()
		{
			InitializeComponent();
		}

		private void HandleClose(object sender, RoutedEventArgs e)
		{
			Close();
		}
	}
}
