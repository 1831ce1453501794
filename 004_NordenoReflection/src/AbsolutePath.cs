namespace Nordeno.IO {
    /// <summary>
    /// Absolute paths in one form, to compare them.
    /// </summary>
    public static class AbsolutePath {
        /// <summary>
        /// The full path of a path, without a directory separator at its end unless it is a root.
        /// </summary>
        public static string FromPath(string path) {
            var fullPath = System.IO.Path.GetFullPath(path);
            var trimmed = fullPath.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar);
            return trimmed.Length < System.IO.Path.GetPathRoot(fullPath).Length ? fullPath : trimmed;
        }
    }
}
