using System;

namespace Bootstrapper
{
    /// <summary>
    /// Asks whether the system restarts now to complete the installation; the handler sets <see cref="Restart"/>.
    /// </summary>
    public sealed class RestartRequiredEventArgs : EventArgs
    {
        public bool Restart { get; set; }
    }
}
