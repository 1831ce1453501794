namespace Print3dService
{
    public enum DriverIsolationMode
    {
        SeparateProcess,
        SeparateAppDomain
    }
}
