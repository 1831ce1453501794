using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Represents a control parameter.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [LocalUseOnly]
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class ConfigureDriverHostParameters : ControlServerParameters
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the impersonator credential for all driver hosts and queues
        ///   for which a local impersonator does not have a default, as a safeguard
        ///   against the case where the local impersonator has been reset.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public ObjectCredential? DefaultCredential { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="ConfigureDriverHostParameters.DriverCredentials" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public ObjectCredential[] DriverCredentials { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="ConfigureDriverHostParameters.QueueCredentials" /> property
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public ObjectCredential[] QueueCredentials { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether the driver host should be
        ///   configured with only the ability to query status as opposed to run
        ///   jobs of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Boolean QueryOnly { get; set; }

        #endregion
    }
}
