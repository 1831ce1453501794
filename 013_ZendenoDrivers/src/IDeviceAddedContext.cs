namespace Zendeno.Drivers
{
    /// <summary>
    /// The context of a device added to the system.
    /// </summary>
    public interface IDeviceAddedContext : IOperationContext
    {
    }
}
