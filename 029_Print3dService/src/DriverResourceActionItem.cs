using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Represents a file or directory input to or output from a driver resource
    ///   process.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [LocalUseOnly]
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    public struct DriverResourceActionItem
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the absolute local or UNC path of the input/output file
        ///   or directory on the storage device attached to the printer of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(IsRequired = true)]
        public String FullPath { get; set; }

        /// <summary>
        ///   Gets or sets the relative path of the input/output file or directory
        ///   within the container of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(IsRequired = true)]
        public String RelativePath { get; set; }

        #endregion
    }
}
