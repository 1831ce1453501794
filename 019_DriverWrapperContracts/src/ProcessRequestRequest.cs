namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Carries a free-form string request, answered by ProcessRequestResponse.
    /// </summary>
    [DataContract]
    public sealed class ProcessRequestRequest : OperationRequest
    {
        /// <summary>
        /// Gets or sets an input string request.
        /// Should be in form {"Section.Request": {...}}.
        /// </summary>
        [DataMember(IsRequired = true)]
        public string Data { get; set; }
    }
}
