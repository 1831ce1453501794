/*
 * Holds the driver property key strings, each with the "BP." prefix. Being const, their values are
 * compiled into every caller.
 */
namespace Print3dService
{
    public static class KnownDriverProperty
    {
        public const string ClassId = "BP.ClassId";
        public const string ClassInterfaceIds = "BP.ClassInterfaceIds";
        public const string Description = "BP.Description";
        public const string ResourceAssembly = "BP.ResourceAssembly";
        public const string ResourceFileName = "BP.ResourceFileName";
    }
}
