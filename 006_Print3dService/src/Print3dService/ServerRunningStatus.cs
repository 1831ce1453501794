namespace Print3dService
{
    public enum ServerRunningStatus
    {
        None,
        UnexpectedShutdown,
        StartingUp,
        Running,
        ShuttingDown,
        ShutDown,
    }
}
