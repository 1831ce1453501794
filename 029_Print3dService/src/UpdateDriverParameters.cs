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
    public sealed class UpdateDriverParameters : ControlServerParameters
    {
        #region Properties

        /// <summary>
        ///   Gets or sets the list of commands to execute.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        [DataMember(IsRequired = true)]
        public Command[] Commands { get; set; }

        /// <summary>
        ///   Gets or sets a value indicating whether to synchronously wait for deployment
        ///   to complete of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Boolean WaitForCompletion { get; set; }

        #endregion

        #region Command

        /// <summary>
        ///   Provides a base class of commands.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
        [KnownType(typeof(AssignDriver))]
        [KnownType(typeof(EnableFilterDriver))]
        [KnownType(typeof(EnableFilterDriverForDriver))]
        [KnownType(typeof(EnableFilterDriverForQueue))]
        [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
        [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
        public abstract class Command
        {
            #region Constructor

            [SuppressMessage("Microsoft.Usage", "CA2214", Justification = "Generated")]
            [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Message Contract")]
            protected Command()
            {}
            #endregion
        }

        #endregion

        #region AssignDriver

        /// <summary>
        ///   Indicates that drivers should be assigned to a queue, or the set of
        ///   available drivers should be reset to the implicit driver.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
        [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
        [SuppressMessage("Microsoft.Usage", "CA2240", Justification = "Generated")]
        public sealed class AssignDriver : Command
        {
            #region Properties

            /// <summary>
            ///   Gets a value indicating whether to restore the implicit driver
            ///   as the only driver assigned to the queue.
            /// </summary>
            /// <filterpriority>1</filterpriority>
            [DataMember(IsRequired = true)]
            public Boolean Assign { get; set; }

            /// <summary>
            ///   Gets or sets the <see cref="AssignDriver.QueueId" /> property
            ///   of the instance.
            /// </summary>
            /// <filterpriority>1</filterpriority>
            [DataMember(EmitDefaultValue = false)]
            public Guid QueueId { get; set; }

            /// <summary>
            ///   Gets the list of IDs of the drivers to assign to the queue.
            /// </summary>
            /// <filterpriority>1</filterpriority>
            [DataMember(IsRequired = true)]
            public Guid[] DriverIds { get; set; }

            #endregion
        }

        #endregion

        #region EnableFilterDriver

        /// <summary>
        ///   Indicates that the implicit driver should be enabled or disabled.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
        [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
        public sealed class EnableFilterDriver : Command
        {
            #region Properties

            /// <summary>
            ///   Gets a value indicating whether to enable the implicit driver.
            /// </summary>
            /// <filterpriority>1</filterpriority>
            [DataMember(IsRequired = true)]
            public Boolean Enable { get; set; }

            /// <summary>
            ///   Gets the list of the IDs of the drivers to enable or disable.
            /// </summary>
            /// <filterpriority>1</filterpriority>
            [DataMember(EmitDefaultValue = false)]
            public Guid[] DriverIds { get; set; }

            #endregion
        }

        #endregion

        #region EnableFilterDriverForDriver

        /// <summary>
        ///   Indicates that the implicit driver should be enabled or disabled for
        ///   a particular driver.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
        [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
        [SuppressMessage("Microsoft.Usage", "CA2240", Justification = "Generated")]
        public sealed class EnableFilterDriverForDriver : Command
        {
            #region Properties

            /// <summary>
            ///   Gets a value indicating whether to enable the implicit driver.
            /// </summary>
            /// <filterpriority>1</filterpriority>
            [DataMember(IsRequired = true)]
            public Boolean Enable { get; set; }

            /// <summary>
            ///   Gets or sets the identifier of the implicit driver of the instance.
            /// </summary>
            /// <filterpriority>1</filterpriority>
            [DataMember(IsRequired = true)]
            public Guid FilterDriverId { get; set; }

            /// <summary>
            ///   Gets the list of the IDs of the drivers to enable or disable.
            /// </summary>
            /// <filterpriority>1</filterpriority>
            [DataMember(IsRequired = true)]
            public Guid[] DriverIds { get; set; }

            #endregion
        }

        #endregion

        #region EnableFilterDriverForQueue

        /// <summary>
        ///   Indicates that the implicit driver should be enabled or disabled for a particular
        ///   queue.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
        [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
        [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
        [SuppressMessage("Microsoft.Usage", "CA2240", Justification = "Generated")]
        public sealed class EnableFilterDriverForQueue : Command
        {
            #region Properties

            /// <summary>
            ///   Gets a value indicating whether to enable the implicit driver.
            /// </summary>
            /// <filterpriority>1</filterpriority>
            [DataMember(IsRequired = true)]
            public Boolean Enable { get; set; }

            /// <summary>
            ///   Gets or sets the identifier of the implicit driver of the instance.
            /// </summary>
            /// <filterpriority>1</filterpriority>
            [DataMember(IsRequired = true)]
            public Guid FilterDriverId { get; set; }

            /// <summary>
            ///   Gets the list of the IDs of the queues to enable or disable.
            /// </summary>
            /// <filterpriority>1</filterpriority>
            [DataMember(IsRequired = true)]
            public Guid[] QueueIds { get; set; }

            #endregion
        }

        #endregion
    }
}
