using System;
using System.Threading;
using System.Threading.Tasks;

namespace CommonUI
{
    /// <summary>
    /// A task that is given a cancellation token and is canceled when disposed.
    /// </summary>
    public sealed class CancellableTask : IDisposable
    {
        private readonly CancellationTokenSource _cancellation = new CancellationTokenSource();
        private readonly Task _task;

        public CancellableTask(Action<CancellationToken> action, TaskCreationOptions creationOptions)
        {
            _task = new Task(() => action(_cancellation.Token), _cancellation.Token, creationOptions);
        }

        public void Start()
        {
            _task.Start();
        }

        /// <summary>
        /// Cancels the task; it ends at its next cancellation check.
        /// </summary>
        public void Dispose()
        {
            _cancellation.Cancel();
        }
    }
}
