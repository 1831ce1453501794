/*
 * Base for event notifications passed to INotifyEvent.NotifyEvent. The known-type entry lets a
 * NotifyCustomEventRequest be deserialized through this base type.
 */
namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Defines a base class for event notfication request.
    /// </summary>
    [DataContract]
    [KnownType(typeof(NotifyCustomEventRequest))]
    public abstract class NotifyEventRequest
    {
        /// <summary>
        /// These flags default to false and are left out of the serialized form when false.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public bool WaitForCompletion { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool NotifySelf { get; set; }

        [DataMember(EmitDefaultValue = false)]
        public bool NotifyAll { get; set; }
               
        [DataMember(EmitDefaultValue = false)]
        public bool IsInsideOperation { get; set; }

        /// <summary>
        /// Defaults to FailFast, the first enum member with value 0, so an omitted value reads back
        /// as FailFast.
        /// </summary>
        [DataMember(EmitDefaultValue = false)]
        public NotifyEventErrorPolicy ErrorPolicy { get; set; }
    }
}
