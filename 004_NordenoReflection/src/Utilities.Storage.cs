namespace Zendeno {
    public static partial class Utilities {
        /// <summary>
        /// Formats a time as a file name that sorts in time order.
        /// </summary>
        public static string DateTimeToFileName(System.DateTime time) {
            return time.ToString("yyyy-MM-dd_HH-mm-ss-fff", System.Globalization.CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Cuts every file under the directory to zero bytes, leaving the files and directories in place.
        /// </summary>
        public static void TrimFilesToZeroSize(string directory) {
            foreach (string file in System.IO.Directory.EnumerateFiles(directory, "*", System.IO.SearchOption.AllDirectories)) {
                using (System.IO.FileStream stream = new System.IO.FileStream(file, System.IO.FileMode.Open, System.IO.FileAccess.Write, System.IO.FileShare.ReadWrite | System.IO.FileShare.Delete)) {
                    stream.SetLength(0);
                }
            }
        }
    }
}
