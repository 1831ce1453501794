/*
 * Tracks the one-time notification of an event: settings are guarded until NotifyAsync runs, and
 * results are available only after it. NotifyAsync sends the request through the notifier on a
 * thread-pool task. It marks the event notified whether that call succeeds, throws, or reports the
 * event unsupported.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DriverWrapperContracts;

namespace DriverClrWrapper
{
    internal sealed class Event
    {
        private readonly INotifyEvent _notifier;
        private bool _notified;
        private bool _waitForCompletion = true;

        public Event(INotifyEvent notifier)
        {
            _notifier = notifier;
        }

        public void EnsureNotNotified()
        {
            if (_notified)
                throw new InvalidOperationException("This event was already notified.");
        }

        public void EnsureNotified()
        {
            if (!_notified)
                throw new InvalidOperationException("This event must be notified first.");
        }

        public bool WaitForCompletion
        {
            get { return _waitForCompletion; }
            set
            {
                EnsureNotNotified();
                _waitForCompletion = value;
            }
        }

        public async Task<TResponse> NotifyAsync<TResponse>(CancellationToken cancellationToken,
                                                            NotifyCustomEventRequest request)
            where TResponse : NotifyEventResponse
        {
            EnsureNotNotified();

            request.WaitForCompletion = _waitForCompletion;
            // Read on the calling thread, before the work moves to the thread pool.
            request.IsInsideOperation = DriverWrapperContracts.OperationContext.Current != null;

            // The token only stops the task from starting. If it is cancelled first, awaiting
            // throws OperationCanceledException and the event stays unnotified.
            var response = await Task.Run(() =>
            {
                try
                {
                    return (TResponse) _notifier.NotifyEvent(request);
                }
                catch (NotSupportedOperationException)
                {
                    // An unsupported notification yields a null response instead of an exception.
                    return null;
                }
                finally
                {
                    _notified = true;
                }
            }, cancellationToken).ConfigureAwait(false);

            return response;
        }
    }
}
