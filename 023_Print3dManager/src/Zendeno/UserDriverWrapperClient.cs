/*
 * Wraps an instance of Print3d.UserDriverWrapper, a type looked up by name in the assembly that
 * defines Queue, and forwards calls to it by member name through reflection. Each static Load
 * method asks the driver for its user driver DLL path, puts that path before the scope-specific
 * arguments, and calls the static loader of the same name on the wrapper type. When the driver
 * reports no DLL, the client holds null, and the Has properties return false. ConfigureDriver and
 * SwitchDriver do no null check, so on a null wrapper InvokeMethod throws NullReferenceException
 * from target.GetType().
 */
namespace Zendeno
{
    using Print3dManager;
    using System;
    using System.Linq;
    using System.Reflection;

    internal sealed class UserDriverWrapperClient
    {
        /// <summary>
        /// The object returned by the static loader, or null when the driver had no user driver
        /// DLL.
        /// </summary>
        private readonly object _userDriverWrapper;

        private UserDriverWrapperClient(object userDriverWrapper)
        {
            _userDriverWrapper = userDriverWrapper;
        }

        /// <summary>
        /// Reads a public or non-public instance property by name and casts the result to T, so a
        /// value of another type throws InvalidCastException.
        /// </summary>
        private static T GetPropertyValue<T>(object target, string propertyName)
        {
            if (target == null)
            {
                throw new ArgumentNullException(nameof(target));
            }

            return (T)target.GetType().InvokeMember(
                                       propertyName,
                                       BindingFlags.Instance |
                                       BindingFlags.Public |
                                       BindingFlags.NonPublic |
                                       BindingFlags.GetProperty,
                                       null,
                                       target,
                                       null);
        }

        /// <summary>
        /// A Type argument makes the lookup run on that type itself, so its static methods are
        /// found; any other object is searched by its runtime type, matching static and instance,
        /// public and non-public methods.
        /// </summary>
        private static object InvokeMethod(object target, string methodName, params object[] args)
        {
            Type targetType = target as Type ?? target.GetType();

            return targetType.InvokeMember(
                              methodName,
                              BindingFlags.Instance |
                              BindingFlags.Static |
                              BindingFlags.Public |
                              BindingFlags.NonPublic |
                              BindingFlags.InvokeMethod,
                              null,
                              target,
                              args);
        }

        private static object CreateUserDriverWrapper(
            Driver driver,
            string loadMethodName,
            params object[] loadMethodArgs)
        {
            // The path comes from the driver's GetUserDriverDll method; a null, empty or
            // whitespace result means no user driver, and the caller then wraps null.
            string userDriverFile = (string)InvokeMethod(driver, "GetUserDriverDll");
            if (string.IsNullOrWhiteSpace(userDriverFile))
            {
                return null;
            }

            // With throwOnError set, a missing wrapper type throws instead of returning null.
            Type userDriverWrapperType = typeof(Queue).Assembly.GetType(
                                             "Print3d.UserDriverWrapper",
                                             throwOnError: true);

            // The DLL path always comes first, so LoadInQueueScope passes dllPath, host, port and
            // queue.Id, in that order.
            var args = new object[] { userDriverFile }.Concat(loadMethodArgs).ToArray();

            return InvokeMethod(userDriverWrapperType, loadMethodName, args);
        }

        public static UserDriverWrapperClient LoadInGlobalScope(Driver driver)
        {
            var userDriverWrapper = CreateUserDriverWrapper(driver, "LoadInGlobalScope");
            return new UserDriverWrapperClient(userDriverWrapper);
        }

        public static UserDriverWrapperClient LoadInDriverScope(
            Driver driver,
            string host,
            int port,
            Queue queue,
            Driver targetDriver)
        {
            // The loader receives its arguments by position: DLL path, host, port, queue id, then
            // target driver id.
            var userDriverWrapper = CreateUserDriverWrapper(
                driver,
                "LoadInDriverScope",
                host,
                port,
                queue.Id,
                targetDriver.Id);
            return new UserDriverWrapperClient(userDriverWrapper);
        }

        public static UserDriverWrapperClient LoadInQueueScope(
            Driver driver,
            string host,
            int port,
            Queue queue)
        {
            var userDriverWrapper = CreateUserDriverWrapper(driver, "LoadInQueueScope", host, port, queue.Id);
            return new UserDriverWrapperClient(userDriverWrapper);
        }

        /// <summary>
        /// The null check short-circuits, so no reflection call is made when nothing was loaded.
        /// </summary>
        public bool HasConfigureDriver =>
            _userDriverWrapper != null && GetPropertyValue<bool>(_userDriverWrapper, nameof(HasConfigureDriver));

        public void ConfigureDriver(IntPtr ownerWindowHandle)
        {
            InvokeMethod(_userDriverWrapper, nameof(ConfigureDriver), ownerWindowHandle);
        }

        public bool HasSwitchDriver =>
            _userDriverWrapper != null && GetPropertyValue<bool>(_userDriverWrapper, nameof(HasSwitchDriver));

        /// <summary>
        /// The args array is passed straight through as the invocation arguments, so each element
        /// becomes a separate parameter of the wrapper's SwitchDriver.
        /// </summary>
        public void SwitchDriver(params object[] args)
        {
            InvokeMethod(_userDriverWrapper, nameof(SwitchDriver), args);
        }
    }
}
