using System;


namespace Nordeno.BuildProcessor.ClientTools
{
    /// <summary>
    /// Represents an unsupported driver error.
    /// </summary>
    public class UnsupportedDriverException : Exception
    {
        /// <summary> 
        /// Constructor
        /// </summary>
        public UnsupportedDriverException(string message) : base(message)
        {
        }
    }
}
