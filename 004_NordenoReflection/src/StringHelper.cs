namespace Nordeno.Text {
    public static class StringHelper {
        /// <summary>
        /// Finds the text between the first <paramref name="start"/> and the next <paramref name="end"/>; null when absent.
        /// </summary>
        public static string FindEnclosedText(string text, string start, string end) {
            int startIndex = text.IndexOf(start, System.StringComparison.Ordinal);
            if (startIndex < 0) {
                return null;
            }
            startIndex += start.Length;
            int endIndex = text.IndexOf(end, startIndex, System.StringComparison.Ordinal);
            return endIndex < 0 ? null : text.Substring(startIndex, endIndex - startIndex);
        }

        /// <summary>
        /// Writes a non-negative index in base 36 (digits, then lower-case letters).
        /// </summary>
        public static string IndexToBase36(int index) {
            const string digits = "0123456789abcdefghijklmnopqrstuvwxyz";
            string result = string.Empty;
            do {
                result = digits[index % 36] + result;
                index /= 36;
            } while (index != 0);
            return result;
        }

        /// <summary>
        /// Cuts the text to at most <paramref name="length"/> characters.
        /// </summary>
        public static string TrimToLength(this string text, int length) {
            return text.Length > length ? text.Substring(0, length) : text;
        }

        /// <summary>
        /// Reads a number written with the invariant culture's format (e.g. "0.25"), whatever the current culture.
        /// </summary>
        public static double ParseAnsiDouble(this string text) {
            return double.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
