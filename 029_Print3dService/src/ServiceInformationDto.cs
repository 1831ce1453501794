/*
 * Describes a service instance: its file-transfer port, its machine name and id, and feature flags
 * for notifications, job queries, job deletion, job priority, queue queries and driver queries.
 */
using System;
using System.Runtime.Serialization;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class ServiceInformationDto
	{
		[DataMember]
		public int FileTransferPort { get; set; }
		[DataMember]
		public string MachineName { get; set; }
		[DataMember]
		public System.Guid MachineId { get; set; }
		/// <summary>
		/// Each feature flag is omitted when false, so a peer that never receives one reads it as
		/// false.
		/// </summary>
		[DataMember( EmitDefaultValue = false )]
		public bool CanNotify { get; set; }
		[DataMember( EmitDefaultValue = false )]
		public bool HasQueryJobs { get; set; }
		[DataMember( EmitDefaultValue = false )]
		public bool HasDeleteJobs { get; set; }
		[DataMember( EmitDefaultValue = false )]
		public bool HasJobPriority { get; set; }
		[DataMember( EmitDefaultValue = false )]
		public bool HasQueryQueues { get; set; }
		[DataMember( EmitDefaultValue = false )]
		public bool HasQueryDrivers { get; set; }
	}
}
