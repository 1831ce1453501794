namespace Zendeno.Telemetry
{
	using System;

	public static class MetricHelper
	{
		public static double ToMetricValue(object value)
		{
			if (value is TimeSpan span)
			{
				return span.TotalSeconds;
			}
			return Convert.ToDouble(value);
		}
	}
}
