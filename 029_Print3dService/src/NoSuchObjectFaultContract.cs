using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.ServiceModel.Dispatcher;

namespace Print3dService
{
    /// <summary>
    ///   Implements a FaultContract that indicates that the service was unable to
    ///   access a requested object, due to lack of authorization, a miscommunication
    ///   with a hardware component, etc.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class NoSuchObjectFaultContract : ServiceFaultContract
    {
        /// <summary>
        ///   The action URI of the fault.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public const string Action = "http://www.nordeno.com/Print3DService/2011/11/NoSuchObjectFaultContract";

        /// <summary>
        /// Identifies the object that could not be accessed. Unlike most members in this contract
        /// set, it lacks EmitDefaultValue = false, so Guid.Empty is still written to the fault
        /// detail.
        /// </summary>
        [DataMember]
        [SuppressMessage("Microsoft.Design", "CA1720", Justification = "Generated")]
        public Guid ObjectId { get; set; }
    }
}
