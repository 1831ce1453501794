namespace Troubleshooter.Resources
{
    /// <summary>
    ///   The strings of App.resx, looked up in the current UI culture.
    /// </summary>
    internal static class App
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
                    resourceMan = new global::System.Resources.ResourceManager("Troubleshooter.Resources.App", typeof(App).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all resource lookups using this strongly typed resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        ///   Looks up a localized string similar to Print3d Troubleshooter.
        /// </summary>
        public static string Title => ResourceManager.GetString("Title", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The launch mode {0} is not supported..
        /// </summary>
        public static string UnsupportedLaunchMode => ResourceManager.GetString("UnsupportedLaunchMode", Culture);
    }
}
