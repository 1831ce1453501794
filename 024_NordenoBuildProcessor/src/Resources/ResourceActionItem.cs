using System;
using System.IO;

namespace Nordeno.BuildProcessor.Resources
{
    /// <summary>
    /// Represents an output file of a resource action.
    /// </summary>
    public sealed class ResourceActionItem
    {
        readonly string _path;

        internal ResourceActionItem(string name, string path)
        {
            Name = name;
            _path = path;
        }

        /// <summary>
        /// Gets the path of the file relative to the output of the action.
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// Opens the content of the file for reading.
        /// </summary>
        public Stream Stream => File.OpenRead(_path);

        public DateTime TimeModified => File.GetLastWriteTimeUtc(_path);
    }
}
