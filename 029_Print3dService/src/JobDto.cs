/*
 * Full description of a print job as exchanged over the contract. It covers identity, flags,
 * priority and status, submission details, per-task records, input files and the ids of the
 * processors assigned to the job.
 */
using System;
using System.Runtime.Serialization;

using Zendeno;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class JobDto
	{
		[DataMember]
		public System.Guid Id { get; set; }
		[DataMember]
		[Nordeno.Security.InsecureString]
		public string Name { get; set; }
		[DataMember]
		public JobFlag Flags { get; set; }
		[LocalUseOnly]
		[DataMember(EmitDefaultValue=false)]
		public bool Transient { get; set; }
		/// <summary>
		/// A Priority of 0 is not serialized and reads back as 0.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public int Priority { get; set; }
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
		/// <summary>
		/// Tasks, InputFiles and ProcessorIds are always emitted, so a null array is written as a
		/// nil element rather than left out.
		/// </summary>
		[DataMember]
		public JobTaskDto[] Tasks { get; set; }
		/// <summary>
		/// Omitted when null.
		/// </summary>
		[DataMember( EmitDefaultValue = false )]
        public string ErrorMessage { get; set; }
		[DataMember]
		public JobFileDto[] InputFiles { get; set; }
		[LocalUseOnly]
		[DataMember( EmitDefaultValue = false )]
        public string OutputDirectory { get; set; }
		[DataMember]
        public System.Guid[] ProcessorIds { get; set; }
	}
}
