/*
 * Request and response shapes for deleting jobs, reading a job's print information or task
 * attachments, adding a job, and querying queues and jobs. A required member fails deserialization
 * when its element is absent. A member with EmitDefaultValue false is left out when it holds its
 * default, and the receiver then sees that default, so a sent false, zero or Guid.Empty cannot be
 * told from an unset one. LocalUseOnly marks several members and one whole class, but those
 * members still carry DataMember and are serialized like the rest.
 */
using System;
using Nordeno.Security;
using System.ServiceModel;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Print3dService
{
    #region Notification Contracts

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class DeleteJobsParameters
    {
        #region Properties

        [DataMember(EmitDefaultValue = false)]
        public Guid MachineId { get; set; }

        /// <summary>
        /// With IsRequired, a message without a QueueId element is rejected while deserializing.
        /// Guid.Empty is still written and accepted, because the check is on presence, not on
        /// value.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Guid QueueId { get; set; }

        /// <summary>
        /// Array of the JobIds to delete.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Guid[] JobIds { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool IncludeNonBrowsable { get; set; }

        [LocalUseOnly]
        [DataMember(EmitDefaultValue = false)]
        public bool LocalOnly { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool CleanDevice { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool Force { get; set; }

        #endregion
    }

    /// <summary>
    /// Has no members, so it serializes as an empty element and the caller gets back an instance
    /// with no data.
    /// </summary>
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class DeleteJobsResult
    {
    }

    #endregion

    #region Print Information Contracts

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class PrintInformationRequest
    {
        [DataMember(IsRequired = true)]
        public Guid QueueId
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public Guid JobId
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public bool WaitForCompletion
        {
            get;
            set;
        }

        /// <summary>
        /// TimeSpan.Zero is omitted on the wire and read back as zero, so a zero timeout and an
        /// unset one look the same to the receiver.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public TimeSpan OperationTimeout
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public bool PeekOnly
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Available and Complete are nullable, so EmitDefaultValue = false drops only null while false
    /// is still written. Each reaches the receiver as null, false or true: three states where a
    /// plain bool has two.
    /// </summary>
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class PrintInformationResponse
    {
        /// <summary>
        /// Indicates whether the driver was able to assemble a log for the job.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? Available
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates whether the requested job was complete.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? Complete
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public Guid FileBatchId
        {
            get;
            set;
        }

        [LocalUseOnly]
        [DataMember(EmitDefaultValue = false)]
        public string Directory
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public string Log
        {
            get;
            set;
        }
    }
    #endregion

    /// <summary>
    /// LocalUseOnly marks the whole class, yet its DataMembers still serialize. RequestId, QueueId,
    /// Name, Submitter and ProcessorIds are required. Every other member is optional and falls back
    /// to false, 0 or null when absent.
    /// </summary>
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    [LocalUseOnly]
    public sealed class AddJobParameters
    {
        #region Properties

        [DataMember(IsRequired = true)]
        public Guid RequestId
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public Guid QueueId
        {
            get;
            set;
        }

        /// <summary>
        /// A null required string is still written as a nil element, so it passes the IsRequired
        /// check and arrives as null. IsRequired guards presence, not content.
        /// </summary>
        [InsecureString]
        [DataMember(IsRequired = true)]
        public string Name
        {
            get;
            set;
        }

        [InsecureString]
        [DataMember(IsRequired = true)]
        public string Submitter
        {
            get;
            set;
        }

        /// <summary>
        /// Several of these switches share names with JobFlag members, but nothing in this class
        /// converts between them. Each is a separate bool on the wire.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool ProcessLocally
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public bool ProcessOnly
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public bool VisibleRemotely
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public bool KeepInQueue
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public bool NonBrowsable
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public bool OverwriteOutput
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public bool Paused
        {
            get;
            set;
        }
		
        [DataMember(EmitDefaultValue = false)]
        public bool Transient
        {
            get;
            set;
        }

        /// <summary>
        /// Priority 0 is omitted and read back as 0, so it also serves as the unset value. No range
        /// is enforced here.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int Priority
        {
            get;
            set;
        }

        /// <summary>
        /// Required, but a null array is written as a nil element and passes the check, as with the
        /// strings above.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Guid[] ProcessorIds
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public JobFileDto[] InputFiles
        {
            get;
            set;
        }

        [InsecureString]
        [DataMember(EmitDefaultValue = false)]
        public string OutputDirectory
        {
            get;
            set;
        }

        #endregion
    }

    /// <summary>
    /// QueueIds is always written, while Queues is optional and may be absent even when QueueIds
    /// has entries. Nothing here ties the two arrays' lengths or order together.
    /// </summary>
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class QueryQueuesResult
    {
        [DataMember(IsRequired = true)]
        public Guid[] QueueIds
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public QueueDto[] Queues
        {
            get;
            set;
        }
    }

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class QueryQueuesParameters
    {
        #region Properties

        /// <summary>
        /// Every member is optional, so an empty instance is valid: MachineId becomes Guid.Empty,
        /// the arrays null and the flags false.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Guid MachineId
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public Guid[] QueueIds
        {
            get;
            set;
        }

        [LocalUseOnly]
        [DataMember(EmitDefaultValue = false)]
        public Guid[] DriverIds
        {
            get;
            set;
        }

        [LocalUseOnly]
        [DataMember(EmitDefaultValue = false)]
        public bool ExcludeIdle
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public bool IncludeDto
        {
            get;
            set;
        }
        
        [DataMember(EmitDefaultValue = false)]
        public bool IncludeNonBrowsable
        {
            get;
            set;
        }

        #endregion
    }

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class QueryJobsParameters
    {
        #region Properties

        [DataMember(EmitDefaultValue = false)]
        public Guid MachineId { get; set; }

        [DataMember(IsRequired = true)]
        public Guid QueueId { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public Guid[] JobIds { get; set; }

        /// <summary>
        ///  Flag to notify whether or not jobs from each driver within a given Queue should be returned in 
        ///  a Dto format.  The specific Dtos that are returned for the QueryJobFunction are TransferJob, ProcessJob, 
        ///  PrintJob or all of them.  The determination is made within the driver code since they own the jobs.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IncludeDto { get; set; }

        /// <summary>
        /// Flag to notify whether or not jobs that are listed as non browsable should be returned when calling the
        /// QueryJobByIds function.  Default value for the Flag is false thereby not displaying non browable jobs in
        /// Web UI.  
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool IncludeNonBrowsable { get; set; }

        /// <summary>
        /// Flag to keep the query at the local level only.  Do not go to the driver code since there is not
        /// need to access the driver at the moment.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool LocalOnly { get; set; }

        #endregion
    }

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class QueryJobsResult
    {
        /// <summary>
        /// Required, so the Jobs element must be present. An empty array and a nil array both
        /// satisfy that, and the reader sees them as empty and as null.
        /// </summary>
        [DataMember(IsRequired = true)]
        public JobDto[] Jobs { get; set; }
    }

    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class TaskAttachmentsRequest
    {
        [DataMember(IsRequired = true)]
        public Guid QueueId
        {
            get;
            set;
        }

        [DataMember(IsRequired = true)]
        public Guid JobId
        {
            get;
            set;
        }

        /// <summary>
        /// TaskType is a plain int rather than an enum, so any value deserializes without a check
        /// against named task types. A value of 0 is still written because the member is required.
        /// </summary>
        [DataMember(IsRequired = true)]
        public int TaskType
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public bool WaitForCompletion
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public TimeSpan OperationTimeout
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public bool PeekOnly
        {
            get;
            set;
        }
    }

    /// <summary>
    /// Same shape as PrintInformationResponse: the nullable Available and Complete keep a false
    /// value on the wire, and Directory is marked LocalUseOnly yet still serialized.
    /// </summary>
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class TaskAttachmentsResponse
    {
        /// <summary>
        /// Indicates whether the driver was able to assemble a log for the job.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? Available
        {
            get;
            set;
        }

        /// <summary>
        /// Indicates whether the requested job was complete.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool? Complete
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public Guid FileBatchId
        {
            get;
            set;
        }

        [LocalUseOnly]
        [DataMember(EmitDefaultValue = false)]
        public string Directory
        {
            get;
            set;
        }

        [DataMember(EmitDefaultValue = false)]
        public string Log
        {
            get;
            set;
        }
    }
}
