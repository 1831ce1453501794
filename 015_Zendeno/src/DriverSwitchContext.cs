using System;

namespace Zendeno
{
    /// <summary>
    /// What a driver's user part is told when a queue switches to it: the queue, the window to own its dialogs,
    /// and a way to cancel the switch.
    /// </summary>
    public abstract class DriverSwitchContext
    {
        public abstract Queue Queue { get; }

        public abstract IntPtr OwnerWindowHandle { get; }

        public abstract bool Cancel { get; set; }
    }
}
