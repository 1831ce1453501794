/*
 * Adds a PrinterName tag, matched without regard to case, whose value is the PrinterName property.
 * The base provider answers any other tag name.
 */
using System;
using System.Collections.Generic;
using Nordeno.BuildProcessor.System.Helpers;

namespace SubmitJob
{
    /// <summary>
    /// Provides the value of the tags of the selected printer in the job name.
    /// </summary>
    public sealed class PrinterTagValueProvider : TagValueProvider
    {
        private const string PrinterNameTag = "PrinterName";

        /// <summary>
        /// Name and description of the one tag this provider adds.
        /// </summary>
        public static IEnumerable<TagInformation> Tags { get; } = new[]
        {
            new TagInformation { Name = PrinterNameTag, Description = Resources.MainWindow.PrinterNameTagDescription }
        };

        public string PrinterName { get; set; }

        public override object GetTagValue(string tagName)
        {
            if (string.Equals(tagName, PrinterNameTag, StringComparison.OrdinalIgnoreCase))
            {
                return PrinterName;
            }

            return base.GetTagValue(tagName);
        }
    }
}
