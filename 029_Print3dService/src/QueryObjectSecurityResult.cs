using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Represents an out-of-band result of querying object security information.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class QueryObjectSecurityResult : ControlServerResult
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the <see cref="QueryObjectSecurityResult.SecurityDescriptor" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMemberAttribute(IsRequired = true)]
        public String SecurityDescriptor { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="QueryObjectSecurityResult.SecurityDescriptorRevision" />
        ///   property of the instance of the message.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMemberAttribute(IsRequired = true)]
        public Int32 SecurityDescriptorRevision { get; set; }

        #endregion
    }
}
