/*
 * Wraps a single IView in a value type that can be passed as an options argument.
 */
namespace CommonUI
{
    using Nordeno;
    using Nordeno.Runtime.InteropServices;
    using Zendeno;
    using Print3dViewModel;
    using System.Security;
    using System.Windows;
    using System.Xaml;

    public struct DriverSwitchOptions
    {
        public IView View { get; set; }
    }
}
