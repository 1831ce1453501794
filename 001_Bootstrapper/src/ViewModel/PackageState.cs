namespace Bootstrapper.ViewModel
{
    /// <summary>
    /// Progress of a bundle package in the installation stage.
    /// </summary>
    public enum PackageState
    {
        InProcess,
        Processed,
        Failed,
        Skipped
    }
}
