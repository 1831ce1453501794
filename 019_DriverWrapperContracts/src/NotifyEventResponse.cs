namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Defines a base class for an event notification response.
    /// </summary>
    [DataContract]
    [KnownType(typeof(NotifyCustomEventResponse))]
    public abstract class NotifyEventResponse
    {
    }
}
