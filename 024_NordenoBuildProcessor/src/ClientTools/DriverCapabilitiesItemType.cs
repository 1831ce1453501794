/*
 * Selects which capabilities document a request item produces.
 */
namespace Nordeno.BuildProcessor.ClientTools {
    public enum DriverCapabilitiesItemType
    {
        Capabilities,
        PrivateCapabilities,
    }
}
