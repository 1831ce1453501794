namespace Nordeno.BuildProcessor.Resources
{
    /// <summary>
    /// Represents a named input parameter of a resource action.
    /// </summary>
    public sealed class ResourceActionParameter
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
