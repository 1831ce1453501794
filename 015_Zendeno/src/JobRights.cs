using System;

namespace Zendeno
{
    /// <summary>
    /// The access rights of a job (as the service checks them).
    /// </summary>
    [Flags]
    public enum JobRights
    {
        None              = 0x0000,
        View              = 0x0001,
        Manage            = 0x0002,
        ReadPermissions   = 0x00020000,
        ChangePermissions = 0x00040000,
        TakeOwnership     = 0x00080000,
        GenericRead       = 0x00020001,
        GenericWrite      = 0x00020002,
        GenericExecute    = 0x00020000,
        GenericAll        = 0x000E0003,
    }
}
