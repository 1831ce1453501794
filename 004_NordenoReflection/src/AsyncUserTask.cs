namespace Nordeno.Threading {
    /// <summary>
    /// Runs the user's actions one after the other off the calling thread, telling when it becomes busy and idle again.
    /// </summary>
    public sealed class AsyncUserTask {
        private readonly object _lock = new object();
        private System.Threading.Tasks.Task _last = System.Threading.Tasks.Task.FromResult(0);
        private int _pending;

        /// <summary>
        /// Raised with <c>true</c> when an action is queued while idle, with <c>false</c> when the last queued action has completed.
        /// </summary>
        public event System.Action<bool> BusyStateChanged;

        public void Execute(System.Action action) {
            lock (_lock) {
                if (_pending++ == 0) {
                    BusyStateChanged?.Invoke(true);
                }
                _last = _last.ContinueWith(_ => {
                    try {
                        action();
                    }
                    finally {
                        lock (_lock) {
                            if (--_pending == 0) {
                                BusyStateChanged?.Invoke(false);
                            }
                        }
                    }
                }, System.Threading.Tasks.TaskScheduler.Default);
            }
        }
    }
}
