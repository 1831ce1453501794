namespace Zendeno {
    /// <summary>
    /// Publishes messages that may arrive out of order in their order: a message waits until the message it follows
    /// has been published, unless it starts a sequence.
    /// </summary>
    public sealed class MessageResequencer<T> : System.IDisposable where T : class {
        private readonly IMessageResequencerComparer<T> _comparer;
        private readonly System.Collections.Generic.List<T> _pending = new System.Collections.Generic.List<T>();
        private readonly object _lock = new object();
        private System.Threading.Tasks.Task _publishing = System.Threading.Tasks.Task.FromResult(0);
        private T _last;
        private bool _disposed;

        public MessageResequencer(IMessageResequencerComparer<T> comparer) {
            _comparer = comparer;
        }

        public System.Threading.CancellationToken CancellationToken { get; set; }

        /// <summary>
        /// Raised for each message in order, off the thread that passed it in.
        /// </summary>
        public event System.Action<T> MessageArrived;

        /// <summary>
        /// Takes a message in; the returned task completes when the messages it released have been published.
        /// </summary>
        public System.Threading.Tasks.Task ProcessMessageAsync(T message) {
            lock (_lock) {
                if (_disposed) {
                    throw new System.InvalidOperationException("The message resequencer has been stopped.");
                }
                int index = _pending.BinarySearch(message, _comparer);
                _pending.Insert(index < 0 ? ~index : index, message);
                System.Collections.Generic.List<T> ready = new System.Collections.Generic.List<T>();
                while (_pending.Count != 0 && (_comparer.IsHeader(_pending[0]) || (_last != null && _comparer.IsFollower(_last, _pending[0])))) {
                    _last = _pending[0];
                    _pending.RemoveAt(0);
                    ready.Add(_last);
                }
                if (ready.Count != 0) {
                    _publishing = _publishing.ContinueWith(_ => Publish(ready), System.Threading.CancellationToken.None, System.Threading.Tasks.TaskContinuationOptions.None, System.Threading.Tasks.TaskScheduler.Default);
                }
                return _publishing;
            }
        }

        private void Publish(System.Collections.Generic.IEnumerable<T> messages) {
            foreach (T message in messages) {
                if (CancellationToken.IsCancellationRequested) {
                    return;
                }
                System.Action<T> handler = MessageArrived;
                if (handler != null) {
                    try {
                        handler(message);
                    }
                    catch (System.Exception e) {
                        System.Diagnostics.Trace.TraceError(e.ToString());
                    }
                }
            }
        }

        public void Dispose() {
            lock (_lock) {
                _disposed = true;
                _pending.Clear();
            }
        }
    }
}
