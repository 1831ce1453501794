namespace Zendeno.Drivers
{
    /// <summary>
    /// The context of detaching the driver from its device.
    /// </summary>
    public interface IDetachFromDeviceContext : IOperationContext
    {
    }
}
