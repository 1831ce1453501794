using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Implements the parameters of an atomic task to be carried out
    ///   by a driver resource of a driver running in a queue.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [LocalUseOnly]
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class ControlLocalDriverResourceParameters : ControlDriverResourceParameters
    {
        #region Properties

        /// <summary>
        ///   Gets or sets a value indicating whether the driver is running in the
        ///   context of a driver host in a driver queue of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Boolean LocalResource { get; set; }

        /// <summary>
        ///   Gets or sets the list of input file items of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public DriverResourceActionItem[] InputItems { get; set; }

        #endregion
    }
}
