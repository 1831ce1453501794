using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Includes driver information to display.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public sealed class DriverDto
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the identifier of the driver.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        public Guid Id { get; set; }

        /// <summary>
        ///   Gets or sets the name of the driver.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        public String Name { get; set; }

        /// <summary>
        ///   Gets or sets the provider of the driver.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        public String Provider { get; set; }

        /// <summary>
        ///   Gets or sets the version of the driver.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        public String Version { get; set; }

        /// <summary>
        ///   Gets or sets the date of the driver.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        public DateTime Date { get; set; }

        /// <summary>
        ///   Gets or sets the supported printers.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember]
        [SuppressMessage("Microsoft.Performance", "CA1819", Justification = "Generated")]
        public PrinterDto[] SupportedPrinters { get; set; }

        /// <summary>
        ///   Gets or sets the list of driver-specific properties of
        ///   the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        [SuppressMessage("Microsoft.Performance", "CA1819", Justification = "Generated")]
        public PropertyDto[] Properties { get; set; }

        #endregion
    }
}
