namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Reply to ControlResourceRequest, adding only optional output properties to the inherited
    /// status and failure reason.
    /// </summary>
    [DataContract]
    public sealed class ControlResourceResponse : OperationResponse
    {        
        /// <summary>
        /// Gets or sets the control action output properties.
        /// </summary>
        /// <value>
        /// As the specified action need not to retrieve a result of its execution, this value can be <see langword="null"/>.
        /// If value is not <see langword="null"/> then each key must match last segment of value.
        /// </value>        
        [DataMember(EmitDefaultValue = false)]
        public Property[] OutputProperties { get; set; }
    }
}
