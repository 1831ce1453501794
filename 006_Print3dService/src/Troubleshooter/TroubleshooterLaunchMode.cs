namespace Troubleshooter
{
    public enum TroubleshooterLaunchMode
    {
        ReportGeneration,
        LanguageSelection,
        StorageRelocation
    }
}
