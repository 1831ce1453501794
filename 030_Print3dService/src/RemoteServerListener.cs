using Zendeno;
using Print3dService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;

namespace Print3dService
{
    /// <summary>
    /// Monitors the notification service via its callback channel.
    /// A nested class implements the callback mechanism and exposes the notification as a simple event.
    /// The callback can handle incoming notifications in parallel, but publishes the notifications in order.
    /// </summary>
    sealed class RemoteServerListener : IDisposable
    {
        /// <summary>
        /// Implements the instance of the callback service.
        /// </summary>
        [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple, UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
        sealed class ServiceCallbackListener : IServiceCallbackContract
        {
            /// <summary>
            /// With ConcurrencyMode.Multiple this handler can fire on several threads at once, so
            /// batches can arrive out of order.
            /// </summary>
            public event Action<NotificationListDto> Notified;

            void IServiceCallbackContract.HandleNotifications(NotificationListDto notificationList)
            {
                Notified?.Invoke(notificationList);
            }
        }

        /// <summary>
        /// The callback object to register with the notification service.
        /// </summary>
        public IServiceCallbackContract Channel { get; } = new ServiceCallbackListener();

        /// <summary>
        /// Handles the <see cref="ServiceCallbackListener.Notified"/> event as raw notification batches.
        /// </summary>
        readonly MessageResequencer<NotificationListDto> _notificationResequencer = new MessageResequencer<NotificationListDto>(NotificationListComparer.Default);

        /// <summary>
        /// Sets up instance for listening to notifications.
        /// </summary>
        public RemoteServerListener(CancellationToken cancellationToken)
        {
            ((ServiceCallbackListener)Channel).Notified += notifications =>
            {
                // Can throw directly from the delegate in the case the MessageResequencer was stopped on another thread.
                try
                {
                    // A synchronous InvalidOperationException is swallowed only after
                    // cancellation; other exceptions propagate back into the callback call.
                    _notificationResequencer.ProcessMessageAsync(notifications);
                }
                catch (InvalidOperationException) when (cancellationToken.IsCancellationRequested)
                {
                    // Ignored once cancellation is requested.
                }
            };

            // The resequencer stops on this token, after which the catch above applies.
            _notificationResequencer.CancellationToken = cancellationToken;
            _notificationResequencer.MessageArrived += notifications =>
            {
                // Batches are published in the order set by NotificationListComparer, and
                // subscribers receive only the inner notification list.
                Notified?.Invoke(notifications.Notifications);
            };
        }

        /// <summary>
        /// Disposes of the instance.
        /// </summary>
        public void Dispose()
        {
            // Callbacks arriving after disposal hit a stopped resequencer and are ignored only if
            // the token is already cancelled.
            _notificationResequencer.Dispose();
        }

        /// <summary>
        /// Raised for incoming notifications.
        /// </summary>
        public event Action<IEnumerable<NotificationBaseDto>> Notified;
    }
}
