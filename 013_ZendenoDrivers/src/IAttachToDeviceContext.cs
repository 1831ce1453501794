namespace Zendeno.Drivers
{
    /// <summary>
    /// The context of attaching the driver to its device.
    /// </summary>
    public interface IAttachToDeviceContext : IOperationContext
    {
    }
}
