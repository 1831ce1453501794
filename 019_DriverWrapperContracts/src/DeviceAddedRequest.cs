namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation request, which notifies a print processor that driver instance has been created for a printing device.
    /// </summary>
    [DataContract]
    public sealed class DeviceAddedRequest : OperationRequest
    {
    }
}
