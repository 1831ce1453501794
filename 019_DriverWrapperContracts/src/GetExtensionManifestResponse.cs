namespace DriverWrapperContracts
{
    using System;
    using System.Runtime.Serialization;

    using Zendeno;

    /// <summary>
    /// Represents an operation response, which tells what an extension driver adds to a target driver.
    /// </summary>
    [DataContract]
    public sealed class GetExtensionManifestResponse : OperationResponse
    {
        /// <summary>
        /// Gets or sets a value indicating whether the extension controls resources.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool CanControlResource { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the extension processes requests.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool CanProcessRequest { get; set; }

        /// <summary>
        /// Gets or sets the processors that the extension adds.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ProcessorInformation[] AddedProcessors { get; set; }

        /// <summary>
        /// Gets or sets the identifiers of the target driver's processors that the extension removes.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Guid[] RemovedProcessorIds { get; set; }
    }
}
