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
    public sealed class QueryDeviceStateParameters
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the <see cref="QueryDeviceStateParameters.QueueId" /> property
        ///   of the instance.
        /// </summary>
        [DataMember(IsRequired = true)]
        public Guid QueueId { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="QueryDeviceStateParameters.JobId" /> property
        ///   of the instance.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Guid JobId { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="QueryDeviceStateParameters.MaxAmount" /> property
        ///   of the instance.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public Int32 MaxAmount { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="QueryDeviceStateParameters.StartTime" /> property
        ///   of the instance.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime? StartTime { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="QueryDeviceStateParameters.EndTime" /> property
        ///   of the instance.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public DateTime? EndTime { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="QueryDeviceStateParameters.StartIndex" /> property
        ///   of the instance.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? StartIndex { get; set; }

        /// <summary>
        ///   Gets or sets the <see cref="QueryDeviceStateParameters.EndIndex" /> property
        ///   of the instance.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public int? EndIndex { get; set; }

        #endregion
    }
}
