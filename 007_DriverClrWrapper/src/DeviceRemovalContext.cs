/*
 * Wraps a device-removal request for the driver, pairing it with a fresh, empty OperationResponse.
 */
using DriverWrapperContracts;

namespace DriverClrWrapper
{
    internal sealed class DeviceRemovalContext : OperationContext, Zendeno.Drivers.IDeviceRemovalContext, Zendeno.Drivers.IOperationContext
    {
        public DeviceRemovalContext(OperationRequest request) : base(request, new OperationResponse())
        {
        }
    }
}
