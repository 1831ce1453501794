/*
 * Launches the manager in driver-assignment mode for the one driver given in the command context.
 */
using System;
using System.Linq;
using Nordeno.Linq;
using Microsoft.Win32.SafeHandles;
using Zendeno;
using Print3dManager;
using Print3dMonitor;
using Print3dService;

namespace Print3dUtil.Commands
{
    internal sealed class AssignDriver
    {
        public static void Run(CommandContext context)
        {
            // Single() throws unless the context holds exactly one driver, so this command needs
            // one driver and no more.
            var options = new ManagerLaunchOptions { LaunchMode = ManagerLaunchMode.AssignDriver, Driver = context.Drivers.Single().Id };
            ManagerControl.LaunchManager(options);
        }
    }
}
