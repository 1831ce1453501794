namespace Zendeno.Telemetry
{
	using System;
	using System.Collections.Generic;
	using System.IO;
	using System.Linq;
	using System.Xml.Linq;

	/// <summary>
	/// Reads and changes the Application Insights configuration (ApplicationInsights.config beside the applications)
	/// that <c>TelemetryConfiguration.Active</c> loads.
	/// </summary>
	public static class ConfigHelper
	{
		private const string LiveMetricsModuleType = "Microsoft.ApplicationInsights.Extensibility.PerfCounterCollector.QuickPulse.QuickPulseTelemetryModule, Microsoft.AI.PerfCounterCollector";

		private static readonly XNamespace _settingsNamespace = "http://schemas.microsoft.com/ApplicationInsights/2013/Settings";

		private static string ConfigFilePath => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ApplicationInsights.config");

		/// <summary>
		/// Gets whether the Live Metrics (QuickPulse) module is configured.
		/// </summary>
		public static bool GetIsLiveMetricsEnabled()
		{
			return File.Exists(ConfigFilePath) && GetLiveMetricsModules(XDocument.Load(ConfigFilePath)).Any();
		}

		/// <summary>
		/// Adds the Live Metrics (QuickPulse) module to the configuration or removes it.
		/// </summary>
		public static void ApplyInsightsConfig(bool isLiveMetricsEnabled)
		{
			if (isLiveMetricsEnabled == GetIsLiveMetricsEnabled())
			{
				return;
			}

			var document = File.Exists(ConfigFilePath)
				? XDocument.Load(ConfigFilePath)
				: new XDocument(new XElement(_settingsNamespace + "ApplicationInsights"));
			if (isLiveMetricsEnabled)
			{
				var modules = document.Root.Element(_settingsNamespace + "TelemetryModules");
				if (modules == null)
				{
					document.Root.Add(modules = new XElement(_settingsNamespace + "TelemetryModules"));
				}
				modules.Add(new XElement(_settingsNamespace + "Add", new XAttribute("Type", LiveMetricsModuleType)));
			}
			else
			{
				GetLiveMetricsModules(document).Remove();
			}
			document.Save(ConfigFilePath);
		}

		private static IEnumerable<XElement> GetLiveMetricsModules(XDocument document)
		{
			return document.Root.Elements(_settingsNamespace + "TelemetryModules")
				.Elements(_settingsNamespace + "Add")
				.Where(module => (string)module.Attribute("Type") == LiveMetricsModuleType);
		}
	}
}
