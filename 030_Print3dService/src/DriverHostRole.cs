namespace Print3dService
{
    /// <summary>
    /// What a driver host process hosts.
    /// </summary>
    internal enum DriverHostRole
    {
        /// <summary>The host runs the driver.</summary>
        DriverHost,
        /// <summary>The host runs the monitor.</summary>
        MonitorHost,
    }
}
