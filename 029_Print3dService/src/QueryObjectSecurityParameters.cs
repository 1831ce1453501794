using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Specifies a security descriptor query of a particular pipeline object.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [LocalUseOnly]
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class QueryObjectSecurityParameters : ControlServerParameters
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the <see cref="QueryObjectSecurityParameters .QueueId" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid QueueId { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="QueryObjectSecurityParameters .JobId" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid JobId { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="QueryObjectSecurityParameters .Default" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        [SuppressMessage("Microsoft.Naming", "CA1720", Justification = "Generated")]
        public Boolean Default { get; set; }

        #endregion
    }
}
