/*
 * Fault contract type with no data members. Action forms its action string by appending
 * "/ServiceFaultContract" to the service namespace.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;

namespace Print3dService
{
	[DataContract(Namespace = ServiceComponentNames.Namespace)]
	public class ServiceFaultContract
    {
		public const string Action = Print3dService.ServiceComponentNames.Namespace+"/ServiceFaultContract";
	}
}
