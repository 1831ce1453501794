/*
 * Value type that describes one input file of a job by its absolute path, relative path and flags.
 */
using System;
using System.Runtime.Serialization;

using Zendeno;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public struct JobFileDto
	{
		[DataMember]
		public string AbsolutePath { get; set; }
		[DataMember]
		public string RelativePath { get; set; }
		[DataMember]
		public JobFileFlag Flags { get; set; }
	}
}
