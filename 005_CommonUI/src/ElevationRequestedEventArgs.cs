/*
 * Carries the parent window handle and a payload for ElevationRequested. AccessControlEditor
 * passes the active page number as Data.
 */
namespace CommonUI
{
    using System;

    public sealed class ElevationRequestedEventArgs : EventArgs
    {
        public ElevationRequestedEventArgs(IntPtr ownerWindowHandle, object data)
        {
            this.OwnerWindowHandle = ownerWindowHandle;
            this.Data = data;
        }

        public IntPtr OwnerWindowHandle { get; set; }
        public object Data { get; set; }
    }
}
