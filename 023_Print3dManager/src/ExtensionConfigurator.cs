using System;
using System.Linq;
using System.Threading;

namespace Print3dManager
{
    using Print3d = Zendeno;

    /// <summary>
    /// This type provides a mechanism for configuring extensions by
    /// loading them in the context of the current view.
    /// </summary>
    public sealed class ExtensionConfigurator
    {
        /// <summary>
        /// DriverId and QueueId start empty, which selects the global scope.
        /// </summary>
        public ExtensionConfigurator(Print3dViewModel.IView view, Guid extensionId)
        {
            _view = view;
            _extensionId = extensionId;
        }

        /// <summary>
        /// Determines whether the current <see cref="ViewTaskStatusChangedEventArgs"/> corresponds to
        /// an <see cref="ExtensionConfigurator"/> instance.
        /// </summary>
        public static bool IsRunning(Print3dViewModel.ViewTaskStatusChangedEventArgs e)
        {
            // Configurator tasks are recognized by the user data given to the scheduler, which
            // RunAsync sets to this instance.
            return (e.UserData is ExtensionConfigurator);
        }

        /// <summary>
        /// Gets or sets the id of the driver that the extension should be associated with
        /// for configuration purposes.
        /// </summary>
        /// <remarks>
        /// Setting this to the empty id results in configuring the extension for all running queues,
        /// setting this property to a driver id that is not empty results in configuring the extension
        /// in the scope of the driver that matches this property.
        /// </remarks>
        /// <value>
        /// Defaults to the empty id.
        /// </value>
        public Guid DriverId { get; set; }

        /// <summary>
        /// Gets or sets the id of the queue that the extension should be associated with
        /// for configuration purposes.
        /// </summary>
        /// <value>
        /// Defaults to the empty id.
        /// </value>
        public Guid QueueId { get; set; }

        /// <summary>
        /// Runs current <see cref="ExtensionConfigurator"/> configuration.
        /// </summary>
        public void RunAsync()
        {
            // Runs without a progress bar and cannot be cancelled. This instance is passed as user
            // data so that IsRunning can recognize the task.
            _view.TaskScheduler.Run(
                (ct, _) => Configure(),
                this,
                CancellationToken.None,
                Print3dViewModel.ViewTaskRunOptions.HideProgressBar);
        }

        private void Configure()
        {
            // Determine the scope in which the ::ConfigureDriver(HWND) function should be called.
            var session = new Print3d.Manager(_view.ServerHost, _view.ServerPort);
            try
            {
                // The extension id is matched against the driver list. First throws
                // InvalidOperationException when no driver matches.
                var driver = session.GetDrivers().First(d => d.Id == _extensionId);
                driver.Refresh();
                Print3d.UserDriverWrapperClient wrapper;

                // A set DriverId takes precedence over QueueId. Driver scope also needs QueueId to
                // name an existing queue, because both lookups use First.
                if (DriverId != Guid.Empty)
                {
                    // Run in driver scope.
                    var queue = session.GetQueues().First(q => q.Id == QueueId);
                    var driverRealization = session.GetDrivers().First(d => d.Id == DriverId);

                    wrapper = Print3d.UserDriverWrapperClient.LoadInDriverScope(driver, _view.ServerHost, _view.ServerPort, queue, driverRealization);
                }
                else if (QueueId != Guid.Empty)
                {
                    // Run in queue scope.
                    var queue = session.GetQueues().First(q => q.Id == QueueId);

                    wrapper = Print3d.UserDriverWrapperClient.LoadInQueueScope(driver, _view.ServerHost, _view.ServerPort, queue);
                }
                else
                {
                    // Anything goes, simply use the global scope.
                    wrapper = Print3d.UserDriverWrapperClient.LoadInGlobalScope(driver);
                }

                // Configure the extension here, on the current thread! In the context of this thread,
                // the user driver client wrapper can provide the window handle of the current view.
                wrapper.ConfigureDriver(_view.WindowHandle);
            }
            finally
            {
                // The session is disconnected even when a lookup or the configuration throws.
                session.Disconnect();
            }
        }

        private readonly Print3dViewModel.IView _view;
        private readonly Guid _extensionId;
    }
}
