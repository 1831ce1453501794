using System;
using DriverWrapperContracts;

namespace Print3dService
{
    /// <summary>
    /// Driver event arguments.
    /// </summary>
    sealed class DriverEventArgs : EventArgs
    {
        /// <summary>
        /// The notification request.
        /// </summary>
        public NotifyEventRequest Request { get; set; }

        /// <summary>
        /// The notification response.
        /// </summary>
        public NotifyEventResponse Response { get; set; }
    }
}
