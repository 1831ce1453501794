namespace Zendeno.Telemetry
{
	using Microsoft.ApplicationInsights.Channel;
	using Microsoft.ApplicationInsights.DataContracts;
	using Microsoft.ApplicationInsights.Extensibility;
	using Microsoft.ApplicationInsights.Extensibility.Implementation;

	/// <summary>
	///     This <see cref="ITelemetryInitializer" /> is used to fill in missing context information
	///     like <see cref="TelemetryContext.Cloud.RoleName" /> and <see cref="TelemetryContext.Cloud.RoleInstance" />.
	/// </summary>
	public sealed class CensorInitializer : ITelemetryInitializer
	{
		/// <summary>
		/// Context of the first item seen with a RoleName; once set it is never replaced.
		/// </summary>
		private TelemetryContext _expectedContext;

		/// <summary>
		///     Called by <see cref="ITelemetryInitializer" /> to initialize one <see cref="ITelemetry" /> type.
		/// </summary>
		public void Initialize(ITelemetry telemetry)
		{
			// Items with no RoleName are filled in here. Before any context has been cached, only
			// RoleInstance and the node name can be filled, both from the device id.
			if (telemetry.Context.Cloud.RoleName == null)
			{
				if (_expectedContext == null)
				{
					var deviceId = Nordeno.TelemetryServices.Tracking.ApplicationTelemetryTracker.GetSystemDeviceId();
					telemetry.Context.Cloud.RoleInstance = deviceId;
					telemetry.Context.GetInternalContext()
						.NodeName = deviceId;
				}
				else
				{
					telemetry.Context.Cloud.RoleInstance = _expectedContext.Cloud.RoleInstance;
					telemetry.Context.Cloud.RoleName = _expectedContext.Cloud.RoleName;
					telemetry.Context.Component.Version = _expectedContext.Component.Version;
					telemetry.Context.Device.Id = _expectedContext.Device.Id;
					telemetry.Context.GetInternalContext()
						.NodeName = _expectedContext.GetInternalContext()
						.NodeName;
				}

				// Marks every item that was filled in by this initializer.
				telemetry.Context.Flags |= 2097152L;
				return;
			}

			// Only the first item with a RoleName becomes the cached context; later ones are left
			// as they are.
			if (_expectedContext == null)
			{
				// Cache this context as the expected context for all other telemetry packets
				_expectedContext = telemetry.Context;
			}
		}
	}
}
