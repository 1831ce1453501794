namespace Print3dMonitor
{
    /// <summary>
    ///   How the selected jobs are removed.
    /// </summary>
    internal enum RemoveJobMode
    {
        RemoveJob,
        RemoveJobAndMcsData,
        RemoveJobForcibly
    }
}
