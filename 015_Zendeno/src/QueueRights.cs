using System;

namespace Zendeno
{
    /// <summary>
    /// The access rights of a queue (as the service checks them).
    /// </summary>
    [Flags]
    public enum QueueRights
    {
        None              = 0x0000,
        View              = 0x0001,
        Manage            = 0x0002,
        Process           = 0x0004,
        Print             = 0x0008,
        ReadPermissions   = 0x00020000,
        ChangePermissions = 0x00040000,
        TakeOwnership     = 0x00080000,
        GenericRead       = 0x00020001,
        GenericWrite      = 0x00020002,
        GenericExecute    = 0x0002000C,
        GenericAll        = 0x000E000F,
    }
}
