namespace Zendeno.Telemetry
{
    using System;
	using System.Collections.Generic;
	using System.Diagnostics.CodeAnalysis;
	using System.Net;
	using System.Net.NetworkInformation;
	using System.Reflection;
	using Nordeno.BuildProcessor.Telemetry;
	using Nordeno.Reflection;
	using Nordeno.TelemetryServices.Tracking;

	/// <summary>
	/// Factory to create Telemetry Services.
	/// </summary>
	public static class TelemetryFactory
	{
		/// <summary>
		/// Gets a Telemetry Service designed to be no-op.
		/// </summary>
		public static ITelemetryService NullService { get; } = new TelemetryService
		{
			IsEnabled = true,
			Tracker = ApplicationTelemetryTracker.Null
		};

		/// <summary>
		/// Gets a Telemetry Service designed to be no-op.
		/// </summary>
		public static ITelemetryService DisabledService { get; } = new TelemetryService
		{
			IsEnabled = false,
			Tracker = ApplicationTelemetryTracker.Disabled
		};

		/// <summary>
		/// Creates a new ITelemetryService.
		/// </summary>
		/// <param name="componentName">The name (group) that will includes runtimes like BPS, BMS, BPP, etc.</param>
		/// <param name="processSessionId">The session id issued to all the runtimes at initialization.</param>
		/// <returns>An instantiated ITelemetryService object.</returns>
		public static ITelemetryService CreateService(string componentName, string processSessionId = null)
		{
			// GetEntryAssembly can return null; the other overload then falls back to this
			// library's version.
			return CreateService(componentName, Assembly.GetEntryAssembly(), processSessionId);
		}

		/// <summary>
		/// Creates a new ITelemetryService.
		/// </summary>
		/// <param name="componentName">The name (group) that will includes runtimes like BPS, BMS, BPP, etc.</param>
		/// <param name="applicationAssembly">The assembly with the application version (mainExe).</param>
		/// <param name="processSessionId">The session id issued to all the runtimes at initialization.</param>
		/// <returns>An instantiated ITelemetryService object.</returns>
		[SuppressMessage(
			"Microsoft.Reliability",
			"CA2000:DisposeObjectsBeforeLosingScope",
			Justification = "Object will be disposed by the caller.")]
		public static ITelemetryService CreateService(string componentName, Assembly applicationAssembly, string processSessionId = null)
		{
			// When disabled, the shared DisabledService is returned before any settings or tracker
			// are built.
			if (!TelemetryConfigurationHelper.IsEnabled)
			{
				return DisabledService;
			}

			var globalProperties = new Dictionary<string, string>();
			// Evaluated on every call, so host name and network domain lookups run each time a
			// service is created.
			if (IsInternalUser)
			{
				globalProperties.Add("UserCohort", "Internal");
			}

			// Version comes from the application assembly. If there is no assembly or version,
			// this library's own version is used instead.
			var settings = new ApplicationTelemetryTrackerSettings
			{
                ComponentName = componentName,
				ComponentVersion = applicationAssembly?.GetName().Version?.ToString() ?? AssemblyHelper.GetAssemblyVersion(typeof(TelemetryFactory)).ToString(),
				GlobalProperties = globalProperties,
				InstrumentationKey = TelemetryConfigurationHelper.InstrumentationKey,
				SessionScope = TelemetrySessionScope.Process
			};

			// The custom key source is chosen only when a key is configured. Otherwise the tracker
			// keeps its default source.
			if (!string.IsNullOrEmpty(settings.InstrumentationKey))
			{
				settings.InstrumentationKeySource = InstrumentationKeySource.UseCustom;
			}

			// The session id is set process-wide through a static call, so it is not limited to
			// this service. Null or empty leaves any earlier id in place.
			if (!string.IsNullOrEmpty(processSessionId))
			{
				ApplicationTelemetryTracker.SetProcessSessionId(processSessionId);
			}

			return new TelemetryService
			{
				IsEnabled = true,
				Tracker = new ApplicationTelemetryTracker(settings)
			};
		}

		/// <summary>
		/// Case-insensitive substring match on user domain, host name and network domain.
		/// Evaluation stops at the first match, so later lookups run only when the earlier ones
		/// miss.
		/// </summary>
		private static bool IsInternalUser =>
			Environment.UserDomainName.IndexOf("Nordeno", StringComparison.OrdinalIgnoreCase) >= 0 ||
			Dns.GetHostName()
				.IndexOf("Nordeno", StringComparison.OrdinalIgnoreCase) >= 0 ||
			IPGlobalProperties.GetIPGlobalProperties()
				.DomainName
				.IndexOf("Nordeno", StringComparison.OrdinalIgnoreCase) >= 0;

		/// <summary>
		/// Implementation of ITelemetryService.
		/// </summary>
		private struct TelemetryService : ITelemetryService
		{
			/// <summary>
			/// Gets or sets a value indicating whether this instance is enabled.
			/// </summary>
			public bool IsEnabled { get; set; }

			/// <summary>
			/// Gets or sets the underlying trace.
			/// </summary>
			public IApplicationTelemetryTracker Tracker { get; set; }
		}
	}
}
