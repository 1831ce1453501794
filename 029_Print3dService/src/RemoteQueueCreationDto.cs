/*
 * Extends QueueCreationDto with a queue id, host and port. Thanks to its base class's KnownType
 * entry, it can be sent where a QueueCreationDto is expected.
 */
using System;
using System.Runtime.Serialization;

namespace Print3dService
{
	[LocalUseOnly]
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public sealed class RemoteQueueCreationDto : QueueCreationDto
	{
		[DataMember]
		public System.Guid QueueId { get; set; }
		[DataMember]
		[Nordeno.Security.InsecureString]
		public string Host { get; set; }
		[DataMember]
		public int Port { get; set; }
	}
}
