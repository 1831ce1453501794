namespace Tray.Resources
{
    /// <summary>
    ///   The strings of Tray.resx, looked up in the current UI culture.
    /// </summary>
    internal static class Tray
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
                    resourceMan = new global::System.Resources.ResourceManager("Tray.Resources.Tray", typeof(Tray).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all resource lookups using this strongly typed resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        ///   Looks up a localized string similar to The Print3d Manager could not be opened: {0}.
        /// </summary>
        public static string CannotOpenManagerMessage => ResourceManager.GetString("CannotOpenManagerMessage", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The options could not be opened: {0}.
        /// </summary>
        public static string CannotOpenOptionsMessage => ResourceManager.GetString("CannotOpenOptionsMessage", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The job {0} is completed..
        /// </summary>
        public static string JobCompletedMessage => ResourceManager.GetString("JobCompletedMessage", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The job {0} failed..
        /// </summary>
        public static string JobFailedMessage => ResourceManager.GetString("JobFailedMessage", Culture);

        /// <summary>
        ///   Looks up a localized string similar to Clear all the recent notifications?.
        /// </summary>
        public static string LogClearingConfirmationMessage => ResourceManager.GetString("LogClearingConfirmationMessage", Culture);

        /// <summary>
        ///   Looks up a localized string similar to Print3d Manager.
        /// </summary>
        public static string ManagerSource => ResourceManager.GetString("ManagerSource", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The printer {0} was added..
        /// </summary>
        public static string PrinterAddedMessage => ResourceManager.GetString("PrinterAddedMessage", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The printer {0} is in error..
        /// </summary>
        public static string PrinterErrorMessage => ResourceManager.GetString("PrinterErrorMessage", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The printer {0} is offline..
        /// </summary>
        public static string PrinterOfflineMessage => ResourceManager.GetString("PrinterOfflineMessage", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The printer {0} was removed..
        /// </summary>
        public static string PrinterRemovedMessage => ResourceManager.GetString("PrinterRemovedMessage", Culture);

        /// <summary>
        ///   Looks up a localized string similar to Printer.
        /// </summary>
        public static string PrinterSource => ResourceManager.GetString("PrinterSource", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The connection to the print service was lost..
        /// </summary>
        public static string ServiceConnectionLostMessage => ResourceManager.GetString("ServiceConnectionLostMessage", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The print service is not available..
        /// </summary>
        public static string ServiceUnavailableMessage => ResourceManager.GetString("ServiceUnavailableMessage", Culture);

        /// <summary>
        ///   Looks up a localized string similar to Print3d Service.
        /// </summary>
        public static string SystemSource => ResourceManager.GetString("SystemSource", Culture);
    }
}
