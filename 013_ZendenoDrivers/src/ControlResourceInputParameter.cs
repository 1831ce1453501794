namespace Zendeno.Drivers
{
    /// <summary>
    /// Resource control input parameter.
    /// </summary>
    public abstract class ControlResourceInputParameter
    {
        /// <summary>
        /// Gets the individual parameter name.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Gets the individual parameter value.
        /// </summary>
        public abstract string Value { get; }
    }
}
