namespace Zendeno.Drivers
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// The process request response.
    /// </summary>
    public interface IProcessRequestResponse
    {
        /// <summary>
        /// Gets or sets the content encoding.
        /// </summary>
        Encoding ContentEncoding { get; set; }

        /// <summary>
        /// Gets the output stream.
        /// </summary>
        Stream OutputStream { get; }
    }
}
