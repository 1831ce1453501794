using System;

namespace CommonUI
{
    /// <summary>
    /// The issues of a queue, or of its server, that the issue resolver detects.
    /// </summary>
    [Flags]
    public enum QueueIssueType
    {
        None = 0,
        Paused = 0x1,
        NoDriver = 0x2,
        MonitorDown = 0x4,
        StorageCorruption = 0x8,
        UnexpectedShutdown = 0x10
    }
}
