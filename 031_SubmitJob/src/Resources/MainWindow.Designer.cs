namespace SubmitJob.Resources
{
    /// <summary>
    ///   The strings of MainWindow.resx, looked up in the current UI culture.
    /// </summary>
    internal static class MainWindow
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
                    resourceMan = new global::System.Resources.ResourceManager("SubmitJob.Resources.MainWindow", typeof(MainWindow).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all resource lookups using this strongly typed resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture { get; set; }

        /// <summary>
        ///   Looks up a localized string similar to All files (*.*)|*.*.
        /// </summary>
        public static string AllFilesFilter => ResourceManager.GetString("AllFilesFilter", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The job name cannot be empty..
        /// </summary>
        public static string JobNameCannotBeEmpty => ResourceManager.GetString("JobNameCannotBeEmpty", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The job name cannot contain any of the following characters: \ / : * ? " &lt; &gt; |.
        /// </summary>
        public static string JobNameLimitations => ResourceManager.GetString("JobNameLimitations", Culture);

        /// <summary>
        ///   Looks up a localized string similar to Choose the output folder of the processed files..
        /// </summary>
        public static string MissedOutputDirectory => ResourceManager.GetString("MissedOutputDirectory", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The printer name.
        /// </summary>
        public static string PrinterNameTagDescription => ResourceManager.GetString("PrinterNameTagDescription", Culture);

        /// <summary>
        ///   Looks up a localized string similar to The job could not be submitted: {0}.
        /// </summary>
        public static string SubmitFailed => ResourceManager.GetString("SubmitFailed", Culture);

        /// <summary>
        ///   Looks up a localized string similar to Submit Job.
        /// </summary>
        public static string Title => ResourceManager.GetString("Title", Culture);

        /// <summary>
        ///   Looks up a localized string similar to Unnamed.
        /// </summary>
        public static string Unnamed => ResourceManager.GetString("Unnamed", Culture);
    }
}
