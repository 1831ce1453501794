using System;
using System.Globalization;
using System.IO;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Print3dManager;
using Print3dService;

namespace Tray
{
	/// <summary>
	/// Starts the tray (Tray.exe): one instance per user, holding the lock file of <see cref="ManagerControl.GetTrayLockPath"/>;
	/// its window stays hidden, only its notification-area icon shows.
	/// </summary>
	public partial class App : Application
	{
		private FileStream _instanceLock;

		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			DispatcherHelper.Initialize();
			Zendeno.Manager.CurrentUICulture = Configuration.LoadDefaultUICulture();
			CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture = Zendeno.Manager.CurrentUICulture;

			_instanceLock = InstanceLock.TryAcquire(ManagerControl.GetTrayLockPath());
			if (_instanceLock == null)
			{
				// Another tray runs for this user.
				Shutdown();
				return;
			}

			var window = new MainWindow();
			MainWindow = window;
			window._taskbarIcon.ForceCreate(false);
		}

		protected override void OnExit(ExitEventArgs e)
		{
			_instanceLock?.Dispose();
			base.OnExit(e);
		}
	}
}
