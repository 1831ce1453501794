namespace Nordeno.BuildProcessor.System.Helpers.Resources
{
    /// <summary>
    ///   The strings of Tags.resx, looked up in the current UI culture.
    /// </summary>
    internal static class Tags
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
                    resourceMan = new global::System.Resources.ResourceManager("Nordeno.BuildProcessor.System.Helpers.Resources.Tags", typeof(Tags).Assembly);
                }
                return resourceMan;
            }
        }

        /// <summary>
        ///   Looks up a localized string similar to The computer name.
        /// </summary>
        public static string ComputerName => ResourceManager.GetString("ComputerName");

        /// <summary>
        ///   Looks up a localized string similar to The current date.
        /// </summary>
        public static string Date => ResourceManager.GetString("Date");

        /// <summary>
        ///   Looks up a localized string similar to The user name.
        /// </summary>
        public static string UserName => ResourceManager.GetString("UserName");
    }
}
