namespace Troubleshooter.Resources
{
    /// <summary>
    ///   The strings of StorageRelocatorWindow.resx, looked up in the current UI culture.
    /// </summary>
    internal static class StorageRelocatorWindow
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
                    resourceMan = new global::System.Resources.ResourceManager("Troubleshooter.Resources.StorageRelocatorWindow", typeof(StorageRelocatorWindow).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all resource lookups using this strongly typed resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        ///   Looks up a localized string similar to Enter the full path of the new location..
        /// </summary>
        public static string FullPathExpected => ResourceManager.GetString("FullPathExpected", Culture);

        /// <summary>
        ///   Looks up a localized string similar to There is not enough free space at the new location..
        /// </summary>
        public static string NotEnoughSpace => ResourceManager.GetString("NotEnoughSpace", Culture);

        /// <summary>
        ///   Looks up a localized string similar to Moving the data....
        /// </summary>
        public static string RelocatingData => ResourceManager.GetString("RelocatingData", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The print service is stopped while its data is moved. Continue?.
        /// </summary>
        public static string RelocationConfirmation => ResourceManager.GetString("RelocationConfirmation", Culture);

        /// <summary>
        ///   Looks up a localized string similar to Choose the new location of the print service's data..
        /// </summary>
        public static string RelocationDirectoryDescription => ResourceManager.GetString("RelocationDirectoryDescription", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The data could not be moved: {0}.
        /// </summary>
        public static string RelocationFailed => ResourceManager.GetString("RelocationFailed", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The data was moved..
        /// </summary>
        public static string RelocationSucceeded => ResourceManager.GetString("RelocationSucceeded", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The data cannot be moved into a folder of its current location..
        /// </summary>
        public static string RelocationToSubdirectoryError => ResourceManager.GetString("RelocationToSubdirectoryError", Culture);

        /// <summary>
        ///   Looks up a localized string similar to Starting the print service....
        /// </summary>
        public static string StartingService => ResourceManager.GetString("StartingService", Culture);

        /// <summary>
        ///   Looks up a localized string similar to Stopping the print service....
        /// </summary>
        public static string StoppingService => ResourceManager.GetString("StoppingService", Culture);
    }
}
