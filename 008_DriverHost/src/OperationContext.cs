/*
 * Tracks one running operation and sends its progress and completion to the service, each callback
 * carrying a per-operation order number that starts at 0 and grows by one per callback. Progress
 * from the wrapper is forwarded only from the operation's own thread; reports from other threads
 * are dropped, and a warning is logged when the operation completes.
 */
using DriverWrapperContracts;

namespace DriverHost
{
    internal sealed class OperationContext : DriverWrapperContracts.OperationContext
    {
        #region Fields

        private readonly IDriverHost _host;
        private readonly OperationRequest _operationRequest;

        private int _callbackOrderNo;
        private bool _callbackFromNonOperationalThreadDetected;

        #endregion

        #region Constructors

        public OperationContext(IDriverHost host, OperationRequest operationRequest)
        {
            _host = host;
            _operationRequest = operationRequest;
        }

        #endregion

        #region Properties

        public OperationRequest Request => _operationRequest;

        #endregion

        #region Methods

        public override void NotifyProgressChanged(string report)
        {
            if (!IsRunningOnOperationalThread)
            {
                _callbackFromNonOperationalThreadDetected = true;
                return;
            }

            // Post-increment gives this report the current number; after progress reports numbered
            // 0 and 1, the completion gets 2.
            _host.PerformCallback(channel => channel.NotifyOperationProgressChanged(_operationRequest.OperationId, _callbackOrderNo++, new OperationProgressDto { XmlReport = report }));
        }

        public void NotifyDelegatedProgressChanged(string report)
        {
            // Delegated reports arrive on service dispatch threads, so the number is taken
            // atomically: with the counter at 3, Increment returns 4 and this report gets 3.
            int orderNo = System.Threading.Interlocked.Increment(ref _callbackOrderNo) - 1;
            _host.PerformCallback(channel => channel.NotifyOperationProgressChanged(_operationRequest.OperationId, orderNo, new OperationProgressDto { XmlReport = report }));
        }

        public void NotifyCompleted(OperationResponse response)
        {
            if (!IsRunningOnOperationalThread)
            {
                _callbackFromNonOperationalThreadDetected = true;
            }
            // Set either by dropped progress reports or by this completion itself running off the
            // operational thread.
            if (_callbackFromNonOperationalThreadDetected)
            {
                _host.Log.Warning($"Callback(s) from non-operational thread(s) detected while executing {_operationRequest.GetType()}");
            }

            _host.PerformCallback(channel => channel.NotifyOperationCompleted(_operationRequest.OperationId, _callbackOrderNo++, response));
        }

        #endregion
    }
}
