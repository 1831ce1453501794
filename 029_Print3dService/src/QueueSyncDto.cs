/*
 * Batch used for queue synchronization. It holds optional service information, full records for
 * changed jobs, only the ids of unchanged jobs, a machine id and a security descriptor.
 */
using System;
using System.Runtime.Serialization;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class QueueSyncDto
	{
		[DataMember(EmitDefaultValue = false)]
		public ServiceInformationDto ServiceInformation { get; set; }
		[DataMember]
		public JobSyncDto[] ChangedJobs { get; set; }
		/// <summary>
		/// Unchanged jobs travel as bare ids, without JobSyncDto records.
		/// </summary>
		[DataMember]
		public System.Guid[] UnchangedJobs { get; set; }
		[DataMember]
		public System.Guid MachineId { get; set; }
		[DataMember( EmitDefaultValue = false )]
		public string SecurityDescriptor { get; set; }
		[DataMember( EmitDefaultValue = false )]
		public int SecurityDescriptorRevision { get; set; }
	}
}
