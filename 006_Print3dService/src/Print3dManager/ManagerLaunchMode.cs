/*
 * Lists the modes the manager can be launched in. ShowVersionOptions and CreatePrinter are aliases
 * that compare equal to Options and AddPrinters.
 */
namespace Print3dManager
{
    public enum ManagerLaunchMode
    {
        Normal,
        Options,
        AddPrinters,
        AssignDriver,
        Clean,
        ConfigureJobSecurity,
        ConfigurePrinterAccess,
        ConfigureQueueSecurity,
        Edit,
        DownloadExtensions,
        DriverAccounts,
        ShowSettings,
        ShowVersionOptions = Options, CreatePrinter = AddPrinters,
    }
}
