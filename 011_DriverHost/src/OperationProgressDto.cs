/*
 * Progress report whose XML content must be present in every serialized message.
 */
using Nordeno.Security;
using System.Runtime.Serialization;

namespace DriverHost
{
    [DataContract]
    public struct OperationProgressDto
    {
        [DataMember(IsRequired = true)]
        [InsecureString]
        public string XmlReport { get; set; }
    }
}
