/*
 * Filters drivers down to those that support a printer model, and ranks them for display. A
 * printer entry counts when its model ID matches, or when it is the any-printer wildcard.
 */
using System;
using Zendeno;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Nordeno.BuildProcessor.Client;

namespace Print3dViewModel
{
	public static class DriverCollectionHelper
	{
		private static bool IsRelevantPrinter(Printer printer, Guid modelId)
		{
			return (printer.ModelId == modelId || ObjectLocator.IsAnyPrinterModel(printer.ModelId));
		}

		public static IEnumerable<Driver> GetRelevantDrivers(IEnumerable<Driver> drivers, Guid modelId)
		{
			return drivers.Where(d => d.GetSupportedPrinters().Any(p => IsRelevantPrinter(p, modelId)));
		}

		public static IEnumerable<Driver> GetRelevantFunctionDrivers(IEnumerable<Driver> drivers, Guid modelId)
		{
			// Unlike GetRelevantDrivers, the wildcard does not count here; only an exact model
			// match does.
			return drivers.Where(d => d.GetSupportedPrinters().Any(p => p.ModelId == modelId));
		}

		private static int GetUIPriority(Driver driver, Guid modelId)
		{
			// The priority set on the first relevant printer entry overrides the driver-wide one.
			// If neither exists, value is null and Convert.ToInt32 yields 0. First throws for a
			// driver with no relevant entry.
			var value = driver.GetSupportedPrinters().First(p => IsRelevantPrinter(p, modelId)).Properties.FirstOrDefault(p => StringComparer.OrdinalIgnoreCase.Equals(p.Name, "BP.UI.Priority"))?.Value ??
						driver.Properties.FirstOrDefault(p => StringComparer.OrdinalIgnoreCase.Equals(p.Name, "BP.UI.Priority"))?.Value;
			return Convert.ToInt32(value, CultureInfo.InvariantCulture);
		}

		private static bool Is64BitDriver(string driverName)
		{
			return driverName.IndexOf("64 bit", StringComparison.OrdinalIgnoreCase) >= 0 || driverName.IndexOf("64-bit", StringComparison.OrdinalIgnoreCase) >= 0;
		}

		public static IEnumerable<Driver> SortByPriority(this IEnumerable<Driver> drivers, Guid modelId)
		{
			// Every key is descending: priority 10 precedes 5, and ties go to better capabilities,
			// then newer dates, then names containing "64 bit" or "64-bit".
			return drivers.Select(d => new {Driver = d, Priority = GetUIPriority(d, modelId)})
				.OrderByDescending(d => d.Priority).ThenByDescending(d => d.Driver.GetSupportedPrinters().First(p => IsRelevantPrinter(p, modelId)).DriverCapabilities, DriverCapabilitiesComparer.Default).ThenByDescending(d => d.Driver.Date)
				.ThenByDescending(d => Is64BitDriver(d.Driver.Name)).Select(d => d.Driver);
		}
	}
}
