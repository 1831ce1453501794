namespace DriverWrapperContracts
{
    using System.Runtime.Serialization;

    /// <summary>
    /// Event dispatch policy for a multicasted event.
    /// </summary>
    [DataContract]
    public enum NotifyEventErrorPolicy
    {
        /// <summary>
        /// Break immediatelly at first error.
        /// </summary>
        [EnumMember]
        FailFast,

        /// <summary>
        /// Stop dispatch immediatelly throwing an aggregated exception afterwards.
        /// </summary>
        [EnumMember]
        Fail,

        /// <summary>
        /// Discard any aggregated errors and focus only on succesfully handled events.
        /// </summary>
        [EnumMember]
        Ignore,

        /// <summary>
        /// Throw has the same value as FailFast, so the two cannot be told apart at run time. It
        /// carries no EnumMember attribute.
        /// </summary>
        Throw = FailFast
    }
}
