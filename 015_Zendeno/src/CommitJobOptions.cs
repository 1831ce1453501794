/*
 * Holds a cancellation token and a timeout, which stays infinite unless set.
 */
using System;
using System.Threading;

namespace Zendeno
{
    public sealed class CommitJobOptions
    {
        public CancellationToken CancellationToken { get; set; }

        public TimeSpan Timeout { get; set; } = System.Threading.Timeout.InfiniteTimeSpan;
    }
}
