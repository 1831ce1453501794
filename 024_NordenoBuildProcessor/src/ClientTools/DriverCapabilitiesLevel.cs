/*
 * Declares three support levels, numbered 0 to 2 in declared order.
 */
namespace Nordeno.BuildProcessor.ClientTools {
    public enum DriverCapabilitiesLevel
    {
        None,
        Emulated,
        Native
    }
}
