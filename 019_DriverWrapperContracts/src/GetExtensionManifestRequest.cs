namespace DriverWrapperContracts
{
    using System;
    using System.Runtime.Serialization;

    using Zendeno;

    /// <summary>
    /// Represents an operation request, which asks an extension (filter) driver what it adds to a target driver.
    /// </summary>
    [DataContract]
    public sealed class GetExtensionManifestRequest : OperationRequest
    {
        /// <summary>
        /// Gets or sets the processors of the target driver that have no extension attached yet.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public ProcessorInformation[] Processors { get; set; }

        /// <summary>
        /// Gets or sets the identifier of the target driver.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Guid TargetDriverId { get; set; }

        /// <summary>
        /// Gets or sets the version of the target driver.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public string TargetDriverVersion { get; set; }
    }
}
