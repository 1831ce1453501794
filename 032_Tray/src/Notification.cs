/*
 * Holds one notification record. MessageHashCode combines source, type, message, details, queue id
 * and job id by XOR, ignoring Index, Time and QueueName, and caches the result on first read.
 */
using System;
namespace Tray
{
	public struct Notification
	{
		public int Index { get; set; }
		public DateTime Time { get; set; }
		public NotificationSource Source { get; set; }
		public NotificationType Type { get; set; }
		public string Message { get; set; }
		/// <summary>
		/// The cache lives inside the struct, so each copy computes and stores its own value.
		/// </summary>
		private int? _messageHashCode;
		public int MessageHashCode
		{
			get
			{
				if (!_messageHashCode.HasValue)
				{
				_messageHashCode = Source.GetHashCode()
					^ Type.GetHashCode()
					^ Message.GetHashCode()
					^ (Details != null ? Details.GetHashCode() : 0)
					^ QueueId.GetHashCode()
					^ JobId.GetHashCode();
				}
				return _messageHashCode.Value;
			}
		}
		public string Details { get; set; }
		public Guid QueueId { get; set; }
		public string QueueName { get; set; }
		public Guid JobId { get; set; }
	}
}
