/*
 * Launches the manager in exclusive instance mode to create a printer, preselecting the driver if
 * one was given; Single requires exactly one driver in the context.
 */
using System.Linq;
using Print3dManager;

namespace Print3dUtil.Commands
{
    internal static class AddPrinter
    {
        public static void Run(CommandContext context)
        {
            var info = new ManagerLaunchOptions
            {
                LaunchMode = ManagerLaunchMode.CreatePrinter,
                InstanceMode = ManagerInstanceMode.InstanceModeExclusive,
            };

            if (context.DriverSpecified)
                info.Driver = context.Drivers.Single().Id;

            ManagerControl.LaunchManager(info);
        }
    }
}
