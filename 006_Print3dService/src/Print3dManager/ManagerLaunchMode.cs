namespace Print3dManager
{
    public enum ManagerLaunchMode
    {
        Normal,
        ShowOptions,
        AddPrinter,
        AssignDriver,
        CleanStorage,
        ConfigureJobSecurity,
        ConfigurePrinterAccess,
        ConfigureQueueSecurity,
        ConfigureServerSecurity,
        ConfigureExtensions
    }
}
