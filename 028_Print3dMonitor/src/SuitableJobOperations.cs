using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Nordeno.BuildProcessor.Monitor.Extensibility;
using Print3dViewModel;

namespace Print3dMonitor
{
    /// <summary>
    ///   Describes a set of job operations which are suitable for a specific job.
    /// </summary>
    internal struct SuitableJobOperations : IEnumerable
    {
        public IView View { get; set; }
        public IJobOperationContext Context { get; set; }

        public IEnumerable<Lazy<IJobOperation, IJobOperationMetadata>> Operations { get; set; }

        /// <inheritdoc />
        public IEnumerator GetEnumerator()
        {
            // A null Operations enumerates as empty instead of throwing.
            return (Operations ?? Enumerable.Empty<object>()).GetEnumerator();
        }
    }
}
