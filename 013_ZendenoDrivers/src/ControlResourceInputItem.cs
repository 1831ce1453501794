namespace Zendeno.Drivers
{
    using System.IO;

    /// <summary>
    /// Individual resource control input item.
    /// </summary>
    public abstract class ControlResourceInputItem
    {
        /// <summary>
        /// Gets the individual input item name.
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Returns the input item stream.
        /// </summary>
        /// <returns>The input item stream.</returns>
        public abstract Stream GetStream();
    }
}
