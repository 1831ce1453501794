using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Implements the parameters of an atomic task to be carried out
    ///   by a driver resource of a driver running within a driver host process of an
    ///   impersonator that does not implement <see cref="PrintQueueRole" />.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class ControlRemoteDriverResourceParameters : ControlDriverResourceParameters
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the identifier of the input file batch of
        ///   the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid InputFileBatchId { get; set; }

        #endregion
    }
}
