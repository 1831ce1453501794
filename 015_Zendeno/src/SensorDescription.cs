namespace Zendeno
{
    /// <summary>
    /// A sensor (meter) a log or a device state reports values of.
    /// </summary>
    public sealed class SensorDescription
    {
        internal SensorDescription(string id, string name)
        {
            Id = id;
            Name = name;
        }

        public string Id { get; }

        public string Name { get; }

        public override string ToString() => Name ?? Id;
    }
}
