namespace Print3dService
{
    /// <summary>
    /// Persistent capabilities of a driver for a printer model, as in <see cref="DriverCapabilitiesDto"/>.
    /// </summary>
    public sealed class DriverCapabilitiesPO
    {
        public DriverPrintMode PrintMode { get; set; }

        public bool CanUploadOnly { get; set; }

        public bool NoUpload { get; set; }

        public bool CanGetPrintDetails { get; set; }
    }
}
