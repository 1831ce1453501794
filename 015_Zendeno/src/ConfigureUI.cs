using System;
using System.Linq;
using Print3dService;

namespace Zendeno
{
    // The configuration UIs of the drivers run in the calling process: the user part of the driver (its user
    // driver DLL) is loaded by Print3d.UserDriverWrapper of this assembly, reached by name as 023 does.

    partial class Driver
    {
        /// <summary>
        /// Gets the path of the driver's user driver DLL, or <c>null</c> if the driver has none.
        /// </summary>
        internal string GetUserDriverDll()
        {
            var request = new QueryDriverParameters { DriverIds = new[] { Id }, IncludeRuntimeInformation = true };
            var result = (QueryDriverResult)_manager.Connection.Call(service => service.EndControlServer(service.BeginControlServer(request, null, null)));
            return result.RuntimeInformations?.FirstOrDefault()?.UserDriverDll;
        }
    }

    partial class Queue
    {
        public bool CanInvokeConfigureDriverUI
        {
            get
            {
                object userDriver = LoadUserDriver();
                return userDriver != null && (bool)userDriver.GetType().GetProperty("HasConfigureDriver").GetValue(userDriver);
            }
        }

        public void InvokeConfigureDriverUI() => InvokeConfigureDriverUI(IntPtr.Zero);

        public void InvokeConfigureDriverUI(IntPtr ownerWindowHandle)
        {
            object userDriver = LoadUserDriver() ?? throw new InvalidOperationException("The driver of the queue has no configuration UI.");
            userDriver.GetType().GetMethod("ConfigureDriver").Invoke(userDriver, new object[] { ownerWindowHandle });
        }

        /// <summary>
        /// Neither the service nor the user driver offers a device configuration UI.
        /// </summary>
        public bool CanInvokeConfigureDeviceUI => false;

        public void InvokeConfigureDeviceUI() => throw new InvalidOperationException("The device of the queue has no configuration UI.");

        private object LoadUserDriver()
        {
            string userDriverDll = Driver?.GetUserDriverDll();
            Type wrapperType = typeof(Queue).Assembly.GetType("Print3d.UserDriverWrapper");
            if (string.IsNullOrWhiteSpace(userDriverDll) || wrapperType == null)
                return null;
            return wrapperType.GetMethod("LoadInQueueScope").Invoke(null, new object[] { userDriverDll, Manager.Host, Manager.Port, Id });
        }
    }

    partial class Job
    {
        /// <summary>
        /// Neither the service nor the user driver offers a job configuration UI.
        /// </summary>
        public bool CanInvokeConfigureUI => false;

        public void InvokeConfigureUI() => throw new InvalidOperationException("The job has no configuration UI.");
    }

    partial class JobTask
    {
        /// <summary>
        /// Gets the task's status: failed or aborted tasks are in error, ended ones finished, started ones running
        /// (the views show the pausing of their job), the others waiting.
        /// </summary>
        public JobTaskStatus Status =>
            !string.IsNullOrEmpty(_dto.FailureReason) || !string.IsNullOrEmpty(_dto.AbortionReason) ? JobTaskStatus.Error
            : _dto.EndUtcTime != default(DateTime) ? JobTaskStatus.Finished
            : _dto.StartUtcTime == default(DateTime) ? JobTaskStatus.Waiting
            : JobTaskStatus.Running;
    }
}
