/*
 * Name and value pair for a property. Because Value is typed object, its runtime type must be one
 * the contract serializer can handle.
 */
using System.Runtime.Serialization;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public struct PropertyDto
	{
		[DataMember]
		public string Name { get; set; }
		[DataMember]
		public object Value { get; set; }
	}
}
