namespace Zendeno.Telemetry
{
	using System;
	using System.Globalization;

	/// <summary>
	/// Converts values to telemetry property values (invariant text); <see cref="MetricHelper" /> does the same for metrics.
	/// </summary>
	public static class PropertyHelper
	{
		public static string ToValue<T>(this T value)
		{
			return Convert.ToString(value, CultureInfo.InvariantCulture);
		}
	}
}
