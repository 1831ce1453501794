using System;
using System.Xml.Serialization;
using Zendeno;

namespace Print3dService
{
    /// <summary>
    /// Persistent state of a job.
    /// </summary>
    public sealed class JobPO
    {
        [XmlAttribute]
        public Guid Id { get; set; }

        public string Name { get; set; }

        public JobFlag Flags { get; set; }

        [XmlIgnore]
        public JobStatus Status { get; set; }

        /// <summary>The status as a number: Mono's XmlSerializer rejects flags with the top bit set (Error).</summary>
        [XmlElement("Status")]
        public uint StatusValue { get => (uint)Status; set => Status = (JobStatus)value; }

        public int Priority { get; set; }

        public string Submitter { get; set; }

        public DateTime SubmitUtcTime { get; set; }

        public string SubmitMachineName { get; set; }

        public Guid SubmitMachineId { get; set; }

        public Guid[] ProcessorIds { get; set; }

        public JobTaskPO[] Tasks { get; set; }

        public string ErrorMessage { get; set; }

        public Guid FileBatchId { get; set; }

        public Guid InputFileBatchId { get; set; }

        public string OutputDirectory { get; set; }

        /// <summary>Gets or sets the changes not yet synchronized with the other server.</summary>
        public JobSyncChange NonSynchronizedChanges { get; set; }

        public string SecurityDescriptor { get; set; }

        public int SecurityDescriptorRevision { get; set; }
    }
}
