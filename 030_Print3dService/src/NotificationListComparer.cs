using Zendeno;

namespace Print3dService
{
    /// <summary>
    /// Orders the notification lists of one listener: the service numbers them from 0 in the order it sends them.
    /// </summary>
    internal sealed class NotificationListComparer : IMessageResequencerComparer<NotificationListDto>
    {
        public static NotificationListComparer Default { get; } = new NotificationListComparer();

        public int Compare(NotificationListDto x, NotificationListDto y)
        {
            return x.Index.CompareTo(y.Index);
        }

        public bool IsHeader(NotificationListDto message)
        {
            return message.Index == 0;
        }

        public bool IsFollower(NotificationListDto followee, NotificationListDto follower)
        {
            return follower.Index == followee.Index + 1;
        }
    }
}
