namespace Zendeno {
    public static partial class Utilities {
        /// <summary>
        /// Adds up the sizes of the files in a directory and its subdirectories; 0 when it does not exist.
        /// </summary>
        public static long CalculateDirectorySize(string directory, System.Threading.CancellationToken cancellationToken) {
            var info = new System.IO.DirectoryInfo(directory);
            if (!info.Exists)
                return 0;
            var size = 0L;
            foreach (var file in info.EnumerateFiles("*", System.IO.SearchOption.AllDirectories)) {
                cancellationToken.ThrowIfCancellationRequested();
                size += file.Length;
            }
            return size;
        }
    }
}
