namespace Nordeno {
    public static class ConsoleEx {
        private static System.Threading.ManualResetEvent _inputAvailable;

        /// <summary>
        /// Gives a wait handle that is set while a key waits in the console input; false (and null) when the input is redirected.
        /// </summary>
        public static bool TryGetInputWaitHandle(out System.Threading.WaitHandle handle) {
            if (System.Console.IsInputRedirected) {
                handle = null;
                return false;
            }
            lock (typeof(ConsoleEx)) {
                if (_inputAvailable == null) {
                    _inputAvailable = new System.Threading.ManualResetEvent(false);
                    new System.Threading.Thread(() => {
                        while (true) {
                            if (System.Console.KeyAvailable) {
                                _inputAvailable.Set();
                            }
                            else {
                                _inputAvailable.Reset();
                            }
                            System.Threading.Thread.Sleep(50);
                        }
                    }) { IsBackground = true, Name = "Console input watcher" }.Start();
                }
            }
            handle = _inputAvailable;
            return true;
        }
    }
}
