using System;

namespace Print3dService
{
    /// <summary>
    /// What committing the changes of a persistent object does.
    /// </summary>
    [Flags]
    internal enum CommitOptions
    {
        /// <summary>Saves the persistent state to the storage.</summary>
        Store = 1 << 0,
        /// <summary>Notifies the clients of the update.</summary>
        Notify = 1 << 1,
    }
}
