using System;
using System.Collections.Generic;
using System.IO;

namespace Nordeno.BuildProcessor.Resources
{
    /// <summary>
    /// Represents the output of a resource action, kept in a local folder until disposed.
    /// </summary>
    public sealed class ResourceActionResult : IDisposable
    {
        readonly string _directory;

        internal ResourceActionResult(string directory, IEnumerable<ResourceActionItem> outputItems)
        {
            _directory = directory;
            OutputItems = outputItems;
        }

        public IEnumerable<ResourceActionItem> OutputItems { get; }

        public void Dispose()
        {
            if (Directory.Exists(_directory))
            {
                Directory.Delete(_directory, true);
            }
        }
    }
}
