/*
 * Passes a required queue, an owner window handle and a settable Cancel flag through the
 * DriverSwitchContext overrides. The constructor rejects a null queue; the handle is stored
 * unchecked and Cancel starts false.
 */
using System;
using Zendeno;

namespace CommonUI
{
    internal sealed class DriverSwitchContextImpl : DriverSwitchContext
    {
        private readonly Queue _queue;
        private readonly IntPtr _ownerWindowHandle;

        public DriverSwitchContextImpl(Queue queue, IntPtr ownerWindowHandle)
        {
            if (queue == null)
                throw new ArgumentNullException("queue");

            _queue = queue;
            _ownerWindowHandle = ownerWindowHandle;
        }

        public override Queue Queue { get { return _queue; } }
        public override IntPtr OwnerWindowHandle { get { return _ownerWindowHandle; } }
        public override bool Cancel { get; set; }
    }
}
