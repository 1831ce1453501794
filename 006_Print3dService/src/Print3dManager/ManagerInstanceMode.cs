/*
 * Manager instance modes; KeepExisting and InstanceModeExclusive both share the value of Once.
 */
namespace Print3dManager
{
    public enum ManagerInstanceMode
    {
        Once,
        Always,
        Object,
        KeepExisting = Once, InstanceModeExclusive = Once,
    }
}
