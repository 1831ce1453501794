/*
 * Request to create a queue for a device. It carries a set of driver ids, a name, and an optional
 * location, comment and non-browsable flag.
 */
using System;
using System.Runtime.Serialization;

namespace Print3dService
{
	[LocalUseOnly]
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	[KnownType( typeof( RemoteQueueCreationDto ) )]
	public class QueueCreationDto
	{
		[DataMember]
		public System.Guid DeviceId { get; set; }
		[DataMember]
		public System.Guid[] DriverIds { get; set; }
		[DataMember]
		[Nordeno.Security.InsecureString]
		public string Name { get; set; }
		/// <summary>
		/// Location, Comment and NonBrowsable are omitted at their defaults.
		/// </summary>
		[DataMember(EmitDefaultValue = false)]
		[Nordeno.Security.InsecureString]
		public string Location { get; set; }
		[DataMember(EmitDefaultValue = false)]
		[Nordeno.Security.InsecureString]
		public string Comment { get; set; }
		[DataMember(EmitDefaultValue = false)]
		public bool NonBrowsable { get; set; }
	}
}
