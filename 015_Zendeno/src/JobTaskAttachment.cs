using System;
using System.IO;

namespace Zendeno
{
    /// <summary>
    /// A file a job task produced (e.g. a print attachment of the device).
    /// </summary>
    public sealed class JobTaskAttachment
    {
        readonly Func<Stream> _openRead;

        internal JobTaskAttachment(string name, long size, YesNoPending available, Func<Stream> openRead)
        {
            Name = name;
            Size = size;
            Available = available;
            _openRead = openRead;
        }

        /// <summary>
        /// Gets the path of the attachment relative to the task's attachments.
        /// </summary>
        public string Name { get; }

        public long Size { get; }

        public YesNoPending Available { get; }

        public Stream OpenRead() => _openRead();
    }
}
