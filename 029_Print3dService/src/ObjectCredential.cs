using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Represents a encrypted password for a remote driver host process.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public struct ObjectCredential
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the identifier of the object for which the password is provided
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid ObjectId { get; set; }

        /// <summary>
        ///   Gets or sets the encrypted password of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(IsRequired = true)]
        public byte[] EncryptedCredential { get; set; }

        #endregion
    }
}
