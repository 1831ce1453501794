using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// The jobs of a queue as of the last <see cref="Refresh"/>.
    /// </summary>
    public sealed class JobCollection : IEnumerable<Job>
    {
        readonly Queue _queue;
        IReadOnlyList<Job> _jobs = new Job[0];

        public JobCollection(Queue queue)
        {
            _queue = queue;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the jobs are read with their details.
        /// </summary>
        public bool IncludeDetails { get; set; }

        public bool IncludeNonBrowsable { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether only the jobs the queue's server holds are read (not those of a remote server).
        /// </summary>
        public bool LocalOnly { get; set; }

        public void Refresh()
        {
            var request = new QueryJobsParameters { QueueId = _queue.Id, IncludeDto = IncludeDetails, IncludeNonBrowsable = IncludeNonBrowsable, LocalOnly = LocalOnly };
            var result = _queue.Manager.Connection.Call(service => service.QueryJobs(request));
            _jobs = (result.Jobs ?? new JobDto[0]).Select(dto => new Job(_queue, dto.Id, IncludeDetails ? dto : null)).ToArray();
        }

        public IEnumerator<Job> GetEnumerator() => _jobs.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
