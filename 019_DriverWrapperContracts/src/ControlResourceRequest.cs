namespace DriverWrapperContracts
{
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation request, which control a printer resource using the specified action and input.
    /// </summary>
    [DataContract]
    public sealed class ControlResourceRequest: OperationRequest
    {
        /// <summary>
        /// Gets or sets a name of resource, which should be controlled.
        /// </summary>
        /// <value>
        /// The resource name.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public string ResourceName { get; set; }

        /// <summary>
        /// Gets or sets the action which should be taken on a specified resource.
        /// </summary>
        /// <value>
        /// The action.
        /// </value>
        [DataMember(EmitDefaultValue = false)]
        public string Action { get; set; }

        /// <summary>
        /// Named input values for the action, left out of the serialized data when null.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public KeyValuePair<string, string>[] InputParameters { get; set; }

        /// <summary>
        /// A second name/value list kept apart from InputParameters. It is also omitted when null,
        /// so receivers must allow it to be absent.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public KeyValuePair<string, string>[] InputItems { get; set; }

        /// <summary>
        /// Gets or sets path to the directory where data should be placed.
        /// </summary>
        /// <value>
        /// The path to the output directory.
        /// </value>
        [DataMember(IsRequired = true)]
        public string OutputDirectory { get; set; }

        /// <summary>
        /// Indicates that the requestor takes no progress reports of this operation.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool ProgressDisabled { get; set; }
    }
}
