/*
 * Turns metric values into doubles; TimeSpans become total seconds.
 */
namespace Zendeno.Telemetry
{
	using System;

	public static class MetricHelper
	{
		public static double ToValue(this object value)
		{
			if (value is TimeSpan span)
			{
				return span.TotalSeconds;
			}
			// Null yields zero; non-convertible types throw.
			return Convert.ToDouble(value);
		}
	}
}
