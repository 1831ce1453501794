using System;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Print3dService
{
    /// <summary>
    ///   Implements a base class for the parameters of an atomic task to be carried out
    ///   by a driver resource of a driver running in a queue.
    /// </summary>
    /// <filterpriority>1</filterpriority>
    [LocalUseOnly]
    [SuppressMessage("Microsoft.Maintainability", "CA1502", Justification = "Generated")]
    [SuppressMessage("Microsoft.Maintainability", "CA1505", Justification = "Generated")]
    [DataContract(Namespace = "http://www.nordeno.com/Print3DService/2011/11")]
    [SuppressMessage("Microsoft.Usage", "CA2240", Justification = "Generated")]
    [KnownType(typeof(ControlLocalDriverResourceParameters))]
    [KnownType(typeof(ControlRemoteDriverResourceParameters))]
    public abstract class ControlDriverResourceParameters
    {
        #region Properties

        /// <summary>
        ///   Gets or sets an identifier used to map notifications to requests
        ///   of the instance.
        /// </summary>
        /// <filterpriority>1</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public Guid RequestId { get; set; }

        /// <summary>
        ///   Gets or sets the identifier of the queue to which the driver belongs
        ///   of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(IsRequired = true)]
        public Guid QueueId { get; set; }

        /// <summary>
        ///   Gets or sets the runtime class name of the driver resource of the
        ///   instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public String ResourceName { get; set; }

        /// <summary>
        ///   Gets or sets the name of the action to carry out of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public String Action { get; set; }

        /// <summary>
        ///   Gets or sets the list of parameters of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public DriverResourceActionParameter[] InputParameters { get; set; }

        /// <summary>
        ///   Gets or sets the request completion timeout of the instance.
        /// </summary>
        /// <filterpriority>2</filterpriority>
        [DataMember(EmitDefaultValue = false)]
        public TimeSpan Timeout { get; set; }

        #endregion

        #region Constructor

        /// <summary>
        /// DataContractSerializer does not run this constructor when it reads a message, so any
        /// default set here would reach only instances built in code, never received requests. The
        /// class is abstract, and only the two subclasses named in the KnownType attributes can be
        /// sent in its place. A new subclass must be listed there too, or the serializer rejects
        /// it. RequestId and Timeout are left off the wire when they are Guid.Empty or
        /// TimeSpan.Zero, so an unset value arrives as that default.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Message Contract")]
        [SuppressMessage("Microsoft.Usage", "CA2214", Justification = "Generated")]
        [SuppressMessage("Microsoft.Design", "CA1062", Justification = "Message Contract")]
        protected ControlDriverResourceParameters()
        { }
        #endregion
    }
}
