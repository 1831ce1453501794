namespace Tray
{
	/// <summary>
	/// What a notification is about.
	/// </summary>
	public enum NotificationSource
	{
		/// <summary>The service and its connection.</summary>
		System,
		/// <summary>The printers of the service: added or removed.</summary>
		Manager,
		/// <summary>A printer: its driver and device.</summary>
		Driver,
		/// <summary>A job of a printer's queue.</summary>
		Queue
	}
}
