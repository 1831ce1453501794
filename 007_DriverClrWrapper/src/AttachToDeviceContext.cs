/*
 * Wraps an attach-to-device request for the driver, pairing it with a fresh, empty
 * OperationResponse.
 */
using DriverWrapperContracts;

namespace DriverClrWrapper
{
    internal sealed class AttachToDeviceContext : OperationContext, Zendeno.Drivers.IAttachToDeviceContext, Zendeno.Drivers.IOperationContext
    {
        public AttachToDeviceContext(OperationRequest request) : base(request, new OperationResponse())
        {
        }
    }
}
