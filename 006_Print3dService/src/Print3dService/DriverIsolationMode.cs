/*
 * Two driver isolation settings; OutsideAppDomain is zero and so the default value.
 */
namespace Print3dService
{
    public enum DriverIsolationMode
    {
        OutsideAppDomain,
        InsideAppDomain
    }
}
