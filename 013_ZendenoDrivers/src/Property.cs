namespace Zendeno.Drivers
{
    using System;

    /// <summary>
    /// A property presented as name-value pair.
    /// </summary>
    [Serializable]
    public struct Property
    {
        /// <summary>
        /// Gets or sets the property name.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the property value.
        /// </summary>
        public object Value { get; set; }
    }
}
