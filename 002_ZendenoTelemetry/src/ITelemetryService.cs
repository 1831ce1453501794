namespace Zendeno.Telemetry
{
	using Nordeno.TelemetryServices.Tracking;

	/// <summary>
	/// Interface for a Telemetry Service.
	/// </summary>
	public interface ITelemetryService
	{
		/// <summary>
		/// Gets a value indicating whether this instance is enabled.
		/// </summary>
		bool IsEnabled { get; }

		/// <summary>
		/// Gets the underlying trace.
		/// </summary>
		IApplicationTelemetryTracker Tracker { get; }
	}
}
