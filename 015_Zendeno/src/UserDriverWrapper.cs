using System;
using System.Linq;
using System.Reflection;
using Zendeno;

namespace Print3d
{
    /// <summary>
    /// Loads the user part of a driver (its user driver DLL) in the calling process, for the driver's own UIs.
    /// Reached by name (Zendeno.UserDriverWrapperClient, Queue.InvokeConfigureDriverUI).
    /// </summary>
    /// <remarks>
    /// The user driver DLL is a .NET assembly whose public class has a <c>ConfigureDriver(IntPtr)</c> and/or a
    /// <c>SwitchDriver(DriverSwitchContext)</c> method; its constructor takes the scope: nothing (global),
    /// host, port and queue id (queue scope), and the id of the driver the queue runs (driver scope).
    /// </remarks>
    internal sealed class UserDriverWrapper
    {
        private readonly object _userDriver;
        private readonly MethodInfo _configureDriver;
        private readonly MethodInfo _switchDriver;

        private UserDriverWrapper(object userDriver)
        {
            _userDriver = userDriver;
            _configureDriver = userDriver.GetType().GetMethod("ConfigureDriver", new[] { typeof(IntPtr) });
            _switchDriver = userDriver.GetType().GetMethod("SwitchDriver", new[] { typeof(DriverSwitchContext) });
        }

        private static UserDriverWrapper Load(string userDriverFile, params object[] scope)
        {
            var type = Assembly.LoadFrom(userDriverFile).GetExportedTypes()
                .First(t => t.IsClass && !t.IsAbstract && (t.GetMethod("ConfigureDriver") != null || t.GetMethod("SwitchDriver") != null));
            return new UserDriverWrapper(Activator.CreateInstance(type, scope));
        }

        public static UserDriverWrapper LoadInGlobalScope(string userDriverFile) => Load(userDriverFile);

        public static UserDriverWrapper LoadInQueueScope(string userDriverFile, string host, int port, Guid queueId) =>
            Load(userDriverFile, host, port, queueId);

        public static UserDriverWrapper LoadInDriverScope(string userDriverFile, string host, int port, Guid queueId, Guid driverId) =>
            Load(userDriverFile, host, port, queueId, driverId);

        public bool HasConfigureDriver => _configureDriver != null;

        public void ConfigureDriver(IntPtr ownerWindowHandle) => _configureDriver.Invoke(_userDriver, new object[] { ownerWindowHandle });

        public bool HasSwitchDriver => _switchDriver != null;

        public void SwitchDriver(DriverSwitchContext context) => _switchDriver.Invoke(_userDriver, new object[] { context });
    }
}
