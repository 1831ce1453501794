namespace DriverWrapperContracts
{
    using System;

    /// <summary>
    /// Provides data for OperationProgress event.
    /// </summary>
    public sealed class OperationProgressEventArgs : System.EventArgs
    {
        /// <summary>
        /// Gets or sets an XML report.
        /// </summary>
        /// <value>
        /// The XML which provides information about print job processing progress.
        /// </value>
        public string XmlReport { get; set; }
    }
}
