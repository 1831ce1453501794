using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Represents a physical request.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class JobFileBatchItemDto
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the <see cref="JobFileBatchItemDto .RelativePath" /> property
        ///   of the instance of the message.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        public string RelativePath { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="JobFileBatchItemDto .Size" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        public Int64 Size { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="JobFileBatchItemDto .TimeCreated" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public DateTime TimeCreated { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="JobFileBatchItemDto .TimeModified" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public DateTime TimeModified { get; set; }

        #endregion
    }
}
