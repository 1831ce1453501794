namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation request, which forces a print processor to detach itself from a printing device.
    /// </summary>
    [DataContract]
    public sealed class DetachFromDeviceRequest : OperationRequest
    {
    }
}
