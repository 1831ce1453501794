namespace Print3dService
{
    /// <summary>
    /// Tells which drivers of a queue perform an operation.
    /// </summary>
    internal enum DriverFilterResult
    {
        /// <summary>The driver does not perform the operation.</summary>
        Skip,
        /// <summary>The driver performs the operation and no further driver is asked.</summary>
        Stop,
    }
}
