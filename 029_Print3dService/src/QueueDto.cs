/*
 * Describes a queue: its host and port, device and driver ids, name, location and comment, status,
 * current device state, an error message and properties.
 */
using System;
using System.Runtime.Serialization;

using Zendeno;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class QueueDto
	{
		/// <summary>
		/// Host, Port and the two ids are always serialized, even when empty or zero.
		/// </summary>
		[DataMember]
		public string Host { get; set; }
		[DataMember]
		public int Port { get; set; }
		[DataMember]
		public System.Guid DeviceId { get; set; }
		[DataMember]
		public System.Guid DriverId { get; set; }
		[DataMember]
		[Nordeno.Security.InsecureString]
		public string Name { get; set; }
		[DataMember(EmitDefaultValue = false)]
		[Nordeno.Security.InsecureString]
		public string Location { get; set; }
		[DataMember(EmitDefaultValue = false)]
		[Nordeno.Security.InsecureString]
		public string Comment { get; set; }
		/// <summary>
		/// Status, DeviceState, ErrorMessage and Properties are dropped at their defaults, so a
		/// zero-valued Status and a missing one read back the same.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		public QueueStatus Status { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public DeviceStateDto DeviceState { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public string ErrorMessage { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public PropertyDto[] Properties { get; set; }
	}
}
