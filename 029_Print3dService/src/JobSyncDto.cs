/*
 * Job record used in queue synchronization. It carries the core fields of JobDto plus a Changes
 * value, a file batch id and a security descriptor with its revision number.
 */
using System;
using System.Runtime.Serialization;

using Zendeno;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class JobSyncDto
	{
		[DataMember]
		public System.Guid Id { get; set; }
		[DataMember]
		public JobSyncChange Changes { get; set; }
		[DataMember]
        public string Name { get; set; }
		[DataMember]
		public JobFlag Flags { get; set; }
		[DataMember]
		public JobStatus Status { get; set; }
		[DataMember]
		public string Submitter { get; set; }
		[DataMember]
		public DateTime SubmitUtcTime { get; set; }
		[DataMember]
		public string SubmitMachineName { get; set; }
		[DataMember]
		public System.Guid SubmitMachineId { get; set; }
		[DataMember]
		public JobTaskDto[] Tasks { get; set; }
		/// <summary>
		/// ErrorMessage, FileBatchId, Priority and both security members are omitted at their
		/// defaults (null, Guid.Empty or 0), so receivers cannot tell "unset" apart from a default
		/// value.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public string ErrorMessage { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public System.Guid FileBatchId { get; set; }
		/// <summary>
		/// Always emitted; a null array goes out as a nil element.
		/// </summary>
		[DataMember]
        public System.Guid[] ProcessorIds { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public int Priority { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string SecurityDescriptor { get; set; }
		[DataMember( EmitDefaultValue = false )]
		public int SecurityDescriptorRevision { get; set; }
	}
}
