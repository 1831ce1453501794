namespace Nordeno.BuildProcessor.ClientTools
{
    internal static class BPConstants
    {
        /// <summary>
        /// The capabilities schema version the build processors answer and the database emulates.
        /// </summary>
        public const string BP_SchemaVersion = KnownDriverCapabilitiesVersion.Schema2016;
    }
}
