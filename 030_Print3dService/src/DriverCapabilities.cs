using System.Linq;

namespace Print3dService
{
    /// <summary>
    /// Exposes the super-set of all possible capabilities a driver offers. The <see cref="DriverCapabilitiesDto"/>, which
    /// was the previous implementation of this value holder, is a only part of the capabilities. Finally, it should be noted
    /// that this is organized alphabetically (case insensitive), where possible, for convenience.
    ///
    /// Capabilities can be read from any driver and summed up. This makes it possible to write drivers that can do stuff like
    /// CanUpload or CanPrint. Such drivers need to convert implicitly to a <see cref="DriverCapabilitiesDto"/> that is understood
    /// by the current driver loader and everyone else who does.
    ///
    /// Note that this is possible since the DriverCapabilitiesDto is a subset of the driver capabilities.
    /// </summary>
    internal struct DriverCapabilities
    {
        public bool CanDrive { get; set; }
        public bool CanGetPrintDetails { get; set; }
        public bool CanMonitor { get; set; }
        public bool CanPrint { get; set; }
        public bool CanUpload { get; set; }

        /// <summary>
        /// Combines two capability sets as a union: each flag is set if either side has it.
        /// </summary>
        public static DriverCapabilities operator +(DriverCapabilities a, DriverCapabilities b) => new DriverCapabilities
        {
            CanDrive = a.CanDrive || b.CanDrive,
            CanGetPrintDetails = a.CanGetPrintDetails || b.CanGetPrintDetails,
            CanMonitor = a.CanMonitor || b.CanMonitor,
            CanPrint = a.CanPrint || b.CanPrint,
            CanUpload = a.CanUpload || b.CanUpload,
        };

        /// <summary>
        /// Only CanDrive can come from the local side. Every other capability is taken from the
        /// remote side alone, so a local-only capability is dropped.
        /// </summary>
        public static DriverCapabilities MergeLocalAndRemoteCapabilities(DriverCapabilities local, DriverCapabilities remote) => new DriverCapabilities
        {
            CanDrive = (local.CanDrive || remote.CanDrive),
            CanGetPrintDetails = remote.CanGetPrintDetails,
            CanMonitor = remote.CanMonitor,
            CanPrint = remote.CanPrint,
            CanUpload = remote.CanUpload,
        };
    }

    /// <summary>
    /// Converts between the different formats DriverCapabilities needs to live in. DriverCapabilitiesDto is also the
    /// point of all the drivers since it as minimal as it gets.
    /// </summary>
    internal static class DriverCapabilitiesConverters
    {
        public static DriverCapabilitiesDto ToDto(DriverCapabilitiesPO c) => new DriverCapabilitiesDto
        {
            CanGetPrintDetails = c.CanGetPrintDetails,
            CanUploadOnly = c.CanUploadOnly,
            NoUpload = c.NoUpload,
            PrintMode = c.PrintMode
        };

        /// <summary>
        /// For example, CanUpload alone gives PrintMode None with CanUploadOnly. CanUpload with
        /// CanPrint gives PrintToDriver with upload allowed. CanPrint without CanUpload sets
        /// NoUpload.
        /// </summary>
        public static DriverCapabilitiesDto ToDto(DriverCapabilities c) => new DriverCapabilitiesDto
        {
            CanGetPrintDetails = c.CanGetPrintDetails,
            CanUploadOnly = c.CanUpload && !c.CanMonitor && !c.CanPrint,
            NoUpload = !c.CanUpload && (c.CanMonitor || c.CanPrint),
            PrintMode = c.CanPrint ? DriverPrintMode.PrintToDriver : (c.CanMonitor ? DriverPrintMode.PrintFromMonitor : DriverPrintMode.None)
        };

        public static DriverCapabilities FromDto(DriverCapabilitiesDto c, System.Guid driverId) => new DriverCapabilities
        {
            CanDrive = true,
            CanGetPrintDetails = c.CanGetPrintDetails || DriverShims.CanGetPrintDetails(driverId),
            CanMonitor = c.PrintMode != DriverPrintMode.None,
            CanPrint = c.PrintMode == DriverPrintMode.PrintToDriver,
            CanUpload = (c.PrintMode == DriverPrintMode.None && c.CanUploadOnly) || (c.PrintMode == DriverPrintMode.PrintFromMonitor && !c.NoUpload) || (c.PrintMode == DriverPrintMode.PrintToDriver && !c.NoUpload),
        };

        public static DriverCapabilities FromPO(DriverCapabilitiesPO c, Driver driver)
        {
            return new DriverCapabilities
            {
                CanDrive = !string.IsNullOrEmpty(driver.DriverDll),
                CanGetPrintDetails = c.CanGetPrintDetails || DriverShims.CanGetPrintDetails(driver),
                CanMonitor = c.PrintMode != DriverPrintMode.None,
                CanPrint = c.PrintMode == DriverPrintMode.PrintToDriver,
                CanUpload = ((c.PrintMode == DriverPrintMode.None && c.CanUploadOnly) || (c.PrintMode == DriverPrintMode.PrintFromMonitor && (!c.NoUpload || driver.IsFunction)) || (c.PrintMode == DriverPrintMode.PrintToDriver && !c.NoUpload)),
            };
        }
    }
}
