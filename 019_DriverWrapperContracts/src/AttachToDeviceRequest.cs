namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation request, which forces a print processor to attach itself to a printing device. 
    /// </summary>
    /// <remarks>
    /// This operation, if successful, should detect whether the printing device is busy or idle and invoke the 
    /// Driver.NotifyJobState method appropriately, followed by Driver.NotifyDeviceState method to notify host that the printing 
    /// device’s state has changed.</remarks>
    [DataContract]
    public sealed class AttachToDeviceRequest : OperationRequest
    {
    }
}
