namespace Zendeno.Drivers
{
    using System.IO;
    using System.Text;

    /// <summary>
    /// The process request request.
    /// </summary>
    public interface IProcessRequestRequest
    {
        /// <summary>
        /// Gets the content encoding.
        /// </summary>
        Encoding ContentEncoding { get; }

        /// <summary>
        /// Gets the input stream.
        /// </summary>
        Stream InputStream { get; }
    }
}
