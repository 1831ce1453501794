namespace Zendeno.Drivers
{
    /// <summary>
    /// The context of a device removal from the system.
    /// </summary>
    public interface IDeviceRemovalContext : IOperationContext
    {
    }
}
