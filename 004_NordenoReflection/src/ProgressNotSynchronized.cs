namespace Nordeno {
    /// <summary>
    /// A progress handler that reports on the reporting thread (unlike <see cref="System.Progress{T}"/>, which posts to the creator's context).
    /// </summary>
    public sealed class ProgressNotSynchronized<T> : System.IProgress<T> {
        private readonly System.Action<T> _handler;

        public ProgressNotSynchronized(System.Action<T> handler) {
            _handler = handler;
        }

        public void Report(T value) {
            _handler(value);
        }
    }
}
