using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// A named value of a queue, driver or printer.
    /// </summary>
    public sealed class Property
    {
        internal Property(PropertyDto dto)
        {
            Name = dto.Name;
            Value = dto.Value;
        }

        public string Name { get; }

        public object Value { get; }
    }
}
