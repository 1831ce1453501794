using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Represents an input/output parameter for an action.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public struct DriverResourceActionParameter
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the name of the input/output parameter of the
        ///   instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(IsRequired = true)]
        public String Name { get; set; }

        /// <summary>
        ///   Gets or sets the value of the input/output parameter of the
        ///   instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public String Value { get; set; }

        #endregion
    }
}
