using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Represents an out-of-band result of querying server state.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class QueryHealthResult : ControlServerResult
    {
        #region Fields

        /// <summary>
        ///   Gets the <see cref="QueryHealthResult.QueuesWithMisconfiguredDriver" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        [SuppressMessage("Microsoft.Design", "CA1051", Justification = "Generated")]
        public Guid[] QueuesWithMisconfiguredDriver;

        #endregion

        #region Properties

        /// <summary>
        ///   Gets or sets a value indicating whether the server detected storage
        ///   corruption during the latest operation of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Boolean StorageCorruption { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether the service of the instance did not complete an orderly
        ///   shutdown on the previous run.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Boolean UnexpectedShutdown { get; set; }

        #endregion
    }
}
