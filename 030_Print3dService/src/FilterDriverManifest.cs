/*
 * Describes what a filter driver offers: its processors, and whether it can control resources and
 * process requests.
 */
using System.Collections.Generic;
using Nordeno.TelemetryServices.Tracking;

namespace Print3dService
{
    internal sealed class FilterDriverManifest
    {
        public IEnumerable<ProcessorInformationDto> Processors { get; set; }
        public bool CanControlResource { get; set; }
        public bool CanProcessRequest { get; set; }

        /// <summary>
        /// One shared instance with null Processors and both flags false.
        /// </summary>
        public static FilterDriverManifest Default { get; } = new FilterDriverManifest();
    }
}
