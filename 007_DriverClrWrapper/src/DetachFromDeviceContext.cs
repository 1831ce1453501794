/*
 * Wraps a detach-from-device request for the driver, pairing it with a fresh, empty
 * OperationResponse in the base context.
 */
using DriverWrapperContracts;

namespace DriverClrWrapper
{
    internal sealed class DetachFromDeviceContext : OperationContext, Zendeno.Drivers.IDetachFromDeviceContext, Zendeno.Drivers.IOperationContext
    {
        public DetachFromDeviceContext(OperationRequest request) : base(request, new OperationResponse())
        {
        }
    }
}
