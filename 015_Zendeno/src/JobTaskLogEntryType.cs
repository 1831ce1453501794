/*
 * Names the severity levels a job task log entry can carry.
 */
namespace Zendeno
{
    public enum JobTaskLogEntryType
    {
        Information,
        Warning,
        Error,
    }
}
