namespace Nordeno.Threading {
    public static class TimerHelper {
        /// <summary>
        /// Disposes of the timer once the callbacks under way have completed, and clears the field.
        /// </summary>
        public static void CompleteCallbacksAndDispose(ref System.Threading.Timer timer) {
            CompleteCallbacksAndDispose(System.Threading.Interlocked.Exchange(ref timer, null));
        }

        internal static void CompleteCallbacksAndDispose(System.Threading.Timer timer) {
            if (timer == null) {
                return;
            }
            using (System.Threading.ManualResetEvent completed = new System.Threading.ManualResetEvent(false)) {
                if (timer.Dispose(completed)) {
                    completed.WaitOne();
                }
            }
        }
    }
}
