/*
 * Three troubleshooter launch modes; ReportGeneration is zero and so the default.
 */
namespace Troubleshooter
{
    public enum TroubleshooterLaunchMode
    {
        ReportGeneration,
        SwitchLanguage,
        RelocateStorage
    }
}
