namespace Nordeno.Globalization {
    public static class Localization {
        /// <summary>
        /// Marks a user-interface text for translation; the product ships its neutral (English) texts only.
        /// </summary>
        public static string LOCALIZE(string text) {
            return text;
        }
    }
}
