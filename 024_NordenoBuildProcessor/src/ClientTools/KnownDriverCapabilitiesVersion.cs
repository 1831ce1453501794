namespace Nordeno.BuildProcessor.ClientTools {
    /// <summary>
    /// Constants of all supported driver capabilities versions
    /// </summary>
    public static class KnownDriverCapabilitiesVersion {
        /// <summary>
        /// XML namespace of the 2016 types; requests pass it as the supported version.
        /// </summary>
        public const string Schema2016 = "http://schemas.nordeno.com/BuildProcessor/2016";
    }
}
