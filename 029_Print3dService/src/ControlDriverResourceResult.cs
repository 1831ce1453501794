using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Represents an in-band result of carrying out a control task with a driver
    ///   resource.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class ControlDriverResourceResult
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the URL of the RESTful configuration and job file server of
        ///   the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Uri FileServerAddress { get; set; }

        /// <summary>
        ///   Gets or sets the identifier of the result file batch of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid OutputFileBatchId { get; set; }

        /// <summary>
        ///   Gets or sets the output parameters of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public PropertyDto[] OutputProperties { get; set; }

        #endregion
    }
}
