/*
 * Server lifecycle states; Unknown, Startup, Ready and Shutdown alias None, StartingUp, Running
 * and ShuttingDown.
 */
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
        Unknown = None, Startup = StartingUp, Ready = Running, Shutdown = ShuttingDown,
    }
}
