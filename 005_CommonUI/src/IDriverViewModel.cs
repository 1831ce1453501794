using System;

namespace CommonUI
{
    /// <summary>
    /// A driver as the driver lists show it.
    /// </summary>
    public interface IDriverViewModel
    {
        Guid Id { get; }

        string Name { get; }

        string Version { get; }
    }
}
