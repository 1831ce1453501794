/*
 * Carries the Queue that an added, removed or updated queue event refers to.
 */
using System;

namespace Zendeno
{
    public sealed class QueueEventArgs : EventArgs
    {
        public QueueEventArgs(Queue queue)
        {
            Queue = queue;
        }

        public Queue Queue { get; }
    }
}
