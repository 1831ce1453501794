namespace Zendeno {
    public static partial class Utilities {
        /// <summary>
        /// The free space, in bytes, available to the user on the disk of a path.
        /// </summary>
        public static ulong GetFreeSpace(string path) {
            return (ulong)new System.IO.DriveInfo(System.IO.Path.GetPathRoot(System.IO.Path.GetFullPath(path))).AvailableFreeSpace;
        }
    }
}
