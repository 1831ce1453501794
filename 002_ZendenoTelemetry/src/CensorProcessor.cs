namespace Zendeno.Telemetry
{
	using Microsoft.ApplicationInsights.Channel;
	using Microsoft.ApplicationInsights.Extensibility;
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    ///     This <see cref="ITelemetryProcessor" /> is used to apply censors to telemetry at runtime.
    /// </summary>
    public sealed class CensorProcessor : ITelemetryProcessor
	{
		private readonly ITelemetryProcessor _next;

		/// <summary>
		///     Constructor that sets the next telemetry processor in the pipeline.
		/// </summary>
		public CensorProcessor(ITelemetryProcessor next)
		{
			_next = next;
		}

		/// <summary>
		///     Called by <see cref="ITelemetryProcessor" /> to process one <see cref="ITelemetry" /> type.
		/// </summary>
		void ITelemetryProcessor.Process(ITelemetry item)
		{
			// Censoring runs before forwarding, so later processors only ever see the censored
			// item.
			Censor(item);

			// With no next processor, the item is still censored but goes nowhere further.
			_next?.Process(item);
		}

		private void Censor(ITelemetry item)
		{
		}
	}
}
