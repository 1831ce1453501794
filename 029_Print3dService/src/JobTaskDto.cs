/*
 * One step of a job's history. It holds the step type, an optional report and upload id, start and
 * end times, the machine that ran it, and abort or failure reasons.
 */
using System;
using System.Runtime.Serialization;

using Zendeno;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
    public sealed class JobTaskDto
	{
		/// <summary>
		/// IsRequired makes deserialization fail when the Type element is missing, so Type is
		/// always written.
		/// </summary>
		[DataMember( IsRequired = true )]
		public JobTaskType Type { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string Report { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string UploadId { get; set; }
		/// <summary>
		/// Times left at DateTime.MinValue are not serialized and read back as MinValue.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
        public DateTime StartUtcTime { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public DateTime EndUtcTime { get; set; }
        [DataMember]
		public string MachineName { get; set; }
		[DataMember]
		public System.Guid MachineId { get; set; }
		[DataMember( EmitDefaultValue = false )]
		public string AbortionReason { get; set; }
		[DataMember( EmitDefaultValue = false )]
		public string FailureReason { get; set; }
	}
}
