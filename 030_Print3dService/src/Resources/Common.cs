namespace Print3dService.Resources
{
    /// <summary>
    ///   The strings of Common.resx, looked up in the current UI culture.
    /// </summary>
    internal static class Common
    {
        private static global::System.Resources.ResourceManager resourceMan;

        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    resourceMan = new global::System.Resources.ResourceManager("Print3dService.Resources.Common", typeof(Common).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The machine no longer exists on the remote server.
        /// </summary>
        public static string AbsentRemoteQueue => ResourceManager.GetString("AbsentRemoteQueue");

        /// <summary>
        ///   Looks up a localized string similar to The driver cannot provide print attachments.
        /// </summary>
        public static string DriverCannotProvidePrintAttachments => ResourceManager.GetString("DriverCannotProvidePrintAttachments");

        /// <summary>
        ///   Looks up a localized string similar to The driver cannot provide print information.
        /// </summary>
        public static string DriverCannotProvidePrintInformation => ResourceManager.GetString("DriverCannotProvidePrintInformation");

        /// <summary>
        ///   Looks up a localized string similar to The driver host did not exit within {0}.
        /// </summary>
        public static string DriverHostExitTimeout => ResourceManager.GetString("DriverHostExitTimeout");

        /// <summary>
        ///   Looks up a localized string similar to The driver host did not respond within {0}.
        /// </summary>
        public static string DriverHostResponseTimeout => ResourceManager.GetString("DriverHostResponseTimeout");

        /// <summary>
        ///   Looks up a localized string similar to The driver did not respond within {0}.
        /// </summary>
        public static string DriverResponseTimeout => ResourceManager.GetString("DriverResponseTimeout");

        /// <summary>
        ///   Looks up a localized string similar to The output directory "{0}" is expected to be empty.
        /// </summary>
        public static string EmptyOutputDirectoryExpected => ResourceManager.GetString("EmptyOutputDirectoryExpected");

        /// <summary>
        ///   Looks up a localized string similar to The print was aborted on the machine.
        /// </summary>
        public static string JobPrintTaskAborted => ResourceManager.GetString("JobPrintTaskAborted");

        /// <summary>
        ///   Looks up a localized string similar to The print failed on the machine.
        /// </summary>
        public static string JobPrintTaskFailed => ResourceManager.GetString("JobPrintTaskFailed");

        /// <summary>
        ///   Looks up a localized string similar to Skipped.
        /// </summary>
        public static string JobTaskSkipped => ResourceManager.GetString("JobTaskSkipped");

        /// <summary>
        ///   Looks up a localized string similar to The machine finished with another job loaded, so the print of this job was missed.
        /// </summary>
        public static string MissedJobPrintedEvent => ResourceManager.GetString("MissedJobPrintedEvent");

        /// <summary>
        ///   Looks up a localized string similar to No interactive user session is available to run the driver host.
        /// </summary>
        public static string NoInteractiveSessionAvailable => ResourceManager.GetString("NoInteractiveSessionAvailable");

        /// <summary>
        ///   Looks up a localized string similar to The operation was forcibly aborted.
        /// </summary>
        public static string OperationForciblyAborted => ResourceManager.GetString("OperationForciblyAborted");

        /// <summary>
        ///   Looks up a localized string similar to Unexpected machine status during printing: {0}.
        /// </summary>
        public static string UnexpectedDeviceStatusDuringPrinting => ResourceManager.GetString("UnexpectedDeviceStatusDuringPrinting");

        /// <summary>
        ///   Looks up a localized string similar to The machine monitor stopped unexpectedly.
        /// </summary>
        public static string UnexpectedMonitorStop => ResourceManager.GetString("UnexpectedMonitorStop");

        /// <summary>
        ///   Looks up a localized string similar to The machine "{0}" is not supported by the driver {1} {2}.
        /// </summary>
        public static string UnsupportedDevice => ResourceManager.GetString("UnsupportedDevice");

        /// <summary>
        ///   Looks up a localized string similar to The driver {0} {1} is not supported by {2}.
        /// </summary>
        public static string UnsupportedDriver => ResourceManager.GetString("UnsupportedDriver");

        /// <summary>
        ///   Looks up a localized string similar to The job has not been uploaded yet.
        /// </summary>
        public static string UploadedJobRequired => ResourceManager.GetString("UploadedJobRequired");
    }
}
