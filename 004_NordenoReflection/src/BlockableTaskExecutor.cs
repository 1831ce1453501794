namespace Nordeno.Threading {
    /// <summary>
    /// Runs actions one at a time until blocked; disposing blocks it once the running action has completed.
    /// </summary>
    public sealed class BlockableTaskExecutor : System.IDisposable {
        private readonly object _lock = new object();
        private bool _blocked;

        public bool TryExecute(System.Action action) {
            lock (_lock) {
                if (_blocked) {
                    return false;
                }
                action();
                return true;
            }
        }

        public void Dispose() {
            lock (_lock) {
                _blocked = true;
            }
        }
    }
}
