namespace Nordeno.ServiceModel {
    /// <summary>
    /// Closes the channel at the end of a using block.
    /// </summary>
    public sealed class AutoCloseChannel : System.IDisposable {
        private readonly object _channel;

        public AutoCloseChannel(object channel) {
            _channel = channel;
        }

        public void Dispose() {
            Zendeno.Utilities.CloseConnection(_channel);
        }
    }
}
