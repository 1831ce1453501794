using System;
using System.ServiceProcess;
using System.Threading.Tasks;

namespace Print3dService
{
    /// <summary>
    /// Stops and starts the installed Windows service of Print3dService (for the storage tools).
    /// </summary>
    public static class WindowsServiceManagement
    {
        private const string ServiceName = "Print3dService";
        private static readonly TimeSpan StopTimeout = TimeSpan.FromMinutes(2);

        public enum ServiceStopResult
        {
            WasNotRunning,
            WasRunning
        }

        /// <summary>
        /// Gets the status of the service; <see cref="WindowsServiceStatus.NotInstalled"/> when there is none.
        /// </summary>
        public static WindowsServiceStatus ServiceStatus
        {
            get
            {
                using (var controller = new ServiceController(ServiceName))
                {
                    try
                    {
                        return (WindowsServiceStatus)controller.Status;
                    }
                    catch (InvalidOperationException)
                    {
                        return WindowsServiceStatus.NotInstalled;
                    }
                }
            }
        }

        /// <summary>
        /// Stops the service and waits until it has stopped.
        /// </summary>
        public static ServiceStopResult StopService()
        {
            var status = ServiceStatus;
            if (status == WindowsServiceStatus.NotInstalled || status == WindowsServiceStatus.Stopped)
                return ServiceStopResult.WasNotRunning;

            using (var controller = new ServiceController(ServiceName))
            {
                if (status == WindowsServiceStatus.StartPending)
                    controller.WaitForStatus(ServiceControllerStatus.Running, StopTimeout);
                if (status != WindowsServiceStatus.StopPending)
                    controller.Stop();
                controller.WaitForStatus(ServiceControllerStatus.Stopped, StopTimeout);
            }
            return status == WindowsServiceStatus.StopPending ? ServiceStopResult.WasNotRunning : ServiceStopResult.WasRunning;
        }

        /// <summary>
        /// Starts the service without waiting for it to run.
        /// </summary>
        public static Task StartServiceAsync()
        {
            return Task.Run(() =>
            {
                using (var controller = new ServiceController(ServiceName))
                    controller.Start();
            });
        }
    }

    /// <summary>
    /// The status of the Windows service; the values of <see cref="ServiceControllerStatus"/>.
    /// </summary>
    public enum WindowsServiceStatus
    {
        NotInstalled = 0,
        Stopped = 1,
        StartPending = 2,
        StopPending = 3,
        Running = 4,
        ContinuePending = 5,
        PausePending = 6,
        Paused = 7
    }
}
