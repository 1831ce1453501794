namespace Print3dService
{
    /// <summary>
    /// Persistent driver or printer property.
    /// </summary>
    public struct PropertyPO
    {
        public string Name { get; set; }

        public string Value { get; set; }
    }
}
