/*
 * Provides a do-nothing callback channel: one shared instance whose notification handler silently
 * discards every notification list it receives.
 */
using System.ServiceModel;

namespace Print3dService
{
    [CallbackBehavior(ConcurrencyMode = ConcurrencyMode.Multiple,
    UseSynchronizationContext = false, IncludeExceptionDetailInFaults = true)]
    public sealed class NullServiceCallbackChannel : IServiceCallbackContract
    {
        public static IServiceCallbackContract Singleton { get; } = new NullServiceCallbackChannel();

        private NullServiceCallbackChannel()
        {
        }

        /// <summary>
        /// The empty body drops notifications without raising an error.
        /// </summary>
        void IServiceCallbackContract.HandleNotifications(NotificationListDto notificationList)
        {
        }
    }
}
