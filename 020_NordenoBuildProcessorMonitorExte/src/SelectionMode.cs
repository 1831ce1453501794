namespace Nordeno.BuildProcessor.Monitor.Extensibility
{
    /// <summary>
    /// Specifies the selection mode of a command.
    /// </summary>
    public enum SelectionMode
    {
        /// <summary>
        /// Indicates that the current command does not involve job selection.
        /// </summary>
        None = 0,

        /// <summary>
        /// Indicates that the current command supports the selection of a single record only.
        /// </summary>
        Single = 1,

        /// <summary>
        /// Indicates that the current command supports the selections of one or multiple records.
        /// </summary>
        Multiple = 2,
    }
}
