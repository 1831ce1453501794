/*
 * Response that carries only the base status and failure-reason fields.
 */
namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    [DataContract]
    public sealed class GetPrintInformationResponse : OperationResponse
    {
    }
}
