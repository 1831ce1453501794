using System;
using System.Diagnostics;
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

			try
			{
				_instanceLock = new FileStream(ManagerControl.GetTrayLockPath(), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read, 4096, FileOptions.DeleteOnClose);
				_instanceLock.SetLength(0);
				var pid = System.Text.Encoding.ASCII.GetBytes(Process.GetCurrentProcess().Id.ToString(CultureInfo.InvariantCulture));
				_instanceLock.Write(pid, 0, pid.Length);
				_instanceLock.Flush();
			}
			catch (IOException)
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
