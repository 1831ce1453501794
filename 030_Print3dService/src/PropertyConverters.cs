using System.Collections.Generic;
using System.Linq;

namespace Print3dService
{
    /// <summary>
    /// Converts the persistent driver and printer properties to their DTOs.
    /// </summary>
    internal static class PropertyConverters
    {
        public static IEnumerable<PropertyDto> ToDto(IEnumerable<PropertyPO> properties) =>
            properties.Select(p => new PropertyDto { Name = p.Name, Value = p.Value });

        /// <summary>
        /// Joins the properties of several drivers into one list; of same-named properties the last driver's value wins.
        /// </summary>
        public static IEnumerable<PropertyPO> Combine(IEnumerable<IEnumerable<PropertyPO>> properties) =>
            properties.SelectMany(p => p).GroupBy(p => p.Name).Select(g => g.Last()).ToArray();
    }
}
