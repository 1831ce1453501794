using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// The queues of a service as of the last <see cref="Refresh"/>.
    /// </summary>
    public sealed class QueueCollection : IEnumerable<Queue>
    {
        readonly Manager _manager;
        IReadOnlyList<Queue> _queues = new Queue[0];

        public QueueCollection(Manager manager)
        {
            _manager = manager;
        }

        /// <summary>
        /// Gets or sets a value indicating whether the queues are read with their details.
        /// </summary>
        public bool IncludeDetails { get; set; }

        public bool IncludeNonBrowsable { get; set; }

        public void Refresh()
        {
            var request = new QueryQueuesParameters { IncludeDto = IncludeDetails, IncludeNonBrowsable = IncludeNonBrowsable };
            var result = _manager.Connection.Call(service => service.QueryQueues(request));
            _queues = (result.QueueIds ?? new System.Guid[0])
                .Select((id, i) => new Queue(_manager, id, IncludeDetails ? result.Queues?.ElementAtOrDefault(i) : null)).ToArray();
        }

        public IEnumerator<Queue> GetEnumerator() => _queues.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}
