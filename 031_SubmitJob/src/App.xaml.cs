using System.Globalization;
using System.Threading;
using System.Windows;
using GalaSoft.MvvmLight.Threading;
using Print3dService;

namespace SubmitJob
{
    /// <summary>
    /// Starts SubmitJob: the window that submits the files of the command line (<see cref="CommandLine"/>) as a job.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            DispatcherHelper.Initialize();
            Zendeno.Manager.CurrentUICulture = Configuration.LoadDefaultUICulture();
            CultureInfo.DefaultThreadCurrentUICulture = Thread.CurrentThread.CurrentUICulture = Zendeno.Manager.CurrentUICulture;

            var commandLine = new CommandLine();
            commandLine.Parse(e.Args);

            MainWindow = new MainWindow(commandLine);
            MainWindow.Show();
        }
    }
}
