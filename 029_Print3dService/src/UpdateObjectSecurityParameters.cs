using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Specifies a security descriptor update of a particular pipeline object.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [LocalUseOnly]
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class UpdateObjectSecurityParameters : ControlServerParameters
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the <see cref="UpdateObjectSecurityParameters .QueueId" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid QueueId { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="UpdateObjectSecurityParameters .JobId" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid JobId { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="UpdateObjectSecurityParameters .SecurityDescriptor" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(IsRequired = true)]
        public String SecurityDescriptor { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="UpdateObjectSecurityParameters .SecurityDescriptorRevision" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(IsRequired = true)]
        public Int32 SecurityDescriptorRevision { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="UpdateObjectSecurityParameters .GroupModified" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Boolean GroupModified { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="UpdateObjectSecurityParameters .OwnerModified" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Boolean OwnerModified { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="UpdateObjectSecurityParameters .AccessRulesModified" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Boolean AccessRulesModified { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="UpdateObjectSecurityParameters .AuditRulesModified" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Boolean AuditRulesModified { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="UpdateObjectSecurityParameters .ResetSubTree" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Boolean ResetSubTree { get; set; }

        #endregion
    }
}
