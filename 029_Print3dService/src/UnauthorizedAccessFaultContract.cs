using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.ServiceModel.Dispatcher;

namespace Print3dService
{
    /// <summary>
    ///   Implements a FaultContract that indicates a lack of authorization for
    ///   performing a particular operation.
    /// </summary>
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class UnauthorizedAccessFaultContract : ServiceFaultContract
    {
        /// <summary>
        ///   The action URI of the fault.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        public const string Action = "http://www.nordeno.com/Print3DService/2011/11/UnauthorizedAccessFaultContract";
    }
}
