using Print3dService;

namespace Zendeno
{
    /// <summary>
    /// What a driver can do with a printer model.
    /// </summary>
    public sealed class DriverCapabilities
    {
        internal DriverCapabilities(DriverCapabilitiesDto dto)
        {
            PrintMode = dto?.PrintMode ?? DriverPrintMode.None;
            CanUploadOnly = dto?.CanUploadOnly ?? false;
            CanUpload = !(dto?.NoUpload ?? true);
            CanGetPrintDetails = dto?.CanGetPrintDetails ?? false;
        }

        public DriverPrintMode PrintMode { get; }

        public bool CanPrint => PrintMode != DriverPrintMode.None;

        /// <summary>
        /// Gets a value indicating whether the driver starts and controls the print (not only monitors it).
        /// </summary>
        public bool CanControlPrint => PrintMode == DriverPrintMode.Normal;

        public bool CanUpload { get; }

        public bool CanUploadOnly { get; }

        public bool CanGetPrintDetails { get; }
    }
}
