namespace Zendeno
{
    /// <summary>
    /// The status of a job task, as the client reads it from the task's times and reasons.
    /// </summary>
    public enum JobTaskStatus
    {
        Waiting,
        Running,
        Paused,
        Finished,
        Error
    }
}
