namespace Zendeno
{
    /// <summary>
    /// Follows the initialization of a newly created queue.
    /// </summary>
    public interface IQueueInitializer
    {
        void ReportProgress(double progressValue, string message);
    }
}
