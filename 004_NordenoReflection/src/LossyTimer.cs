namespace Nordeno.Threading {
    /// <summary>
    /// Calls back periodically; a tick that comes while the previous callback still runs is lost.
    /// </summary>
    public sealed class LossyTimer : System.IDisposable {
        private readonly System.Action _callback;
        private readonly System.Threading.Timer _timer;
        private System.TimeSpan _interval;
        private int _running;

        public LossyTimer(System.Action callback, System.TimeSpan interval) {
            _callback = callback;
            _interval = interval;
            _timer = new System.Threading.Timer(OnTick, null, interval, interval);
        }

        public System.TimeSpan Interval {
            get {
                return _interval;
            }
            set {
                _interval = value;
                _timer.Change(value, value);
            }
        }

        private void OnTick(object state) {
            if (System.Threading.Interlocked.CompareExchange(ref _running, 1, 0) != 0) {
                return;
            }
            try {
                _callback();
            }
            catch (System.OperationCanceledException) {
                // the callback ends a run it gave up this way; the next tick calls it again
            }
            finally {
                System.Threading.Interlocked.Exchange(ref _running, 0);
            }
        }

        public void Dispose() {
            // A running callback ends first and no later tick calls back (Mono signals a timer's disposal before its callbacks end);
            // 2 marks the timer disposed, so that disposing it again doesn't wait.
            System.Threading.SpinWait.SpinUntil(() => System.Threading.Interlocked.CompareExchange(ref _running, 2, 0) != 1);
            TimerHelper.CompleteCallbacksAndDispose(_timer);
        }
    }
}
