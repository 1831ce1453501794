namespace Troubleshooter.Resources
{
    /// <summary>
    ///   The strings of LanguageSelectorWindow.resx, looked up in the current UI culture.
    /// </summary>
    internal static class LanguageSelectorWindow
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
                    resourceMan = new global::System.Resources.ResourceManager("Troubleshooter.Resources.LanguageSelectorWindow", typeof(LanguageSelectorWindow).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all resource lookups using this strongly typed resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        ///   Looks up a localized string similar to The language could not be changed.{0}{1}.
        /// </summary>
        public static string LanguageChangeError => ResourceManager.GetString("LanguageChangeError", Culture);

        /// <summary>
        ///   Looks up a localized string similar to Language.
        /// </summary>
        public static string LanguageChangeErrorTitle => ResourceManager.GetString("LanguageChangeErrorTitle", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The new language is used when the Print3d tools are started again..
        /// </summary>
        public static string RestartWarningMessage => ResourceManager.GetString("RestartWarningMessage", Culture);

        /// <summary>
        ///   Looks up a localized string similar to Restart required.
        /// </summary>
        public static string RestartWarningTitle => ResourceManager.GetString("RestartWarningTitle", Culture);
    }
}
