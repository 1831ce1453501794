namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation request, which notifies a print processor that they must perform cleanup of driver instance.
    /// </summary>
    [DataContract]
    public sealed class DeviceRemovalRequest : OperationRequest
    {
    }
}
