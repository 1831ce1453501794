/*
 * Wraps a device-added request for the driver, pairing it with a fresh, empty OperationResponse.
 */
using DriverWrapperContracts;

namespace DriverClrWrapper
{
    internal sealed class DeviceAddedContext : OperationContext, Zendeno.Drivers.IDeviceAddedContext, Zendeno.Drivers.IOperationContext
    {
        public DeviceAddedContext(OperationRequest request) : base(request, new OperationResponse())
        {
        }
    }
}
