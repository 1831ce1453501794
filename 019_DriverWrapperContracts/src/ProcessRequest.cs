namespace DriverWrapperContracts
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// Represents an operation request, which processes a job and generates information xml file and a NCS xml file per add-on.
    /// If OutputDir is null, this means that the original job file has been changed and it is OK.
    /// If OutputDir is changed, the print processor save the job file with the new name and returns it via the response.
    /// If file(s) don’t exist or can’t be copied, the print processor MUST generate information log and return it via OutputPath string 
    /// property of output response structure in addition to setting status to ‘Failed’. 
    /// In this case both input and output directories can remain intact, i.e. if some files have been written to the new location, 
    /// the driver might not clean up the output directory.
    /// </summary>
    [DataContract]
    public sealed class ProcessRequest : OperationRequest
    {
        /// <summary>
        /// Gets or sets the absolute path to the input directory which contains the job and .ini file.
        /// </summary>
        /// <value>
        /// The path to the input directory.
        /// </value>
        [DataMember(EmitDefaultValue=false)]
        public string InputDirectory { get; set; }

        /// <summary>
        /// Gets or sets the path to the directory where job information and attachments should be placed.
        /// </summary>
        /// <value>
        /// The path to the output directory.
        /// </value>
        [DataMember(EmitDefaultValue=false)]        
        public string OutputDirectory { get; set; }

        /// <summary>
        /// Gets or sets a collection of running add-ons ids, to be passed for this particular process operation
        /// </summary>
        [DataMember(IsRequired=true)]
        public Guid[] ProcessorIds { get; set; }

        /// <summary>
        /// Indicates that the job does not need any additional work in terms of uploading/printing it with a printer driver;
        /// that is, the host can proceed directly to job print.
        /// </summary>
        [DataMember(EmitDefaultValue=false)]
        public bool UploadScheduled { get; set; }

        /// <summary>
        /// Indicates that the requestor takes no progress reports of this operation.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool ProgressDisabled { get; set; }
    }
}
