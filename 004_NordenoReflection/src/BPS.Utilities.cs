/*
 * Collects general-purpose helpers: resolving assemblies from extra folders, building file lists,
 * copying, moving and creating directories, flushing files to disk, running console processes with
 * timeout and cancellation, and diffing collections. The resolver hooks the current AppDomain's
 * AssemblyResolve event for its lifetime and probes folders in a fixed order. DirectoryEx.Copy and
 * Move share CopyDirectoryOptions and call StreamHelper to force written data to disk.
 * ConsoleCommandExecutor is configured through properties first, then runs one process per Execute
 * call. ComparerEx offers a sorted merge diff for dictionaries and a quadratic diff for arbitrary
 * sequences.
 */
namespace Nordeno.Reflection {
    /// <summary>
    /// Stays registered on AppDomain.CurrentDomain.AssemblyResolve from construction until Dispose,
    /// so an undisposed instance keeps answering resolve requests and stays reachable through the
    /// event.
    /// </summary>
    public sealed class AssemblyResolver : System.IDisposable {
        /// <summary>
        /// Probed in insertion order after the requesting assembly's own folder; duplicates are
        /// kept and simply probed twice.
        /// </summary>
        private readonly System.Collections.Generic.ICollection<string> _searchDirectories = new System.Collections.Generic.List<string>();
    
        public AssemblyResolver() {
            System.AppDomain.CurrentDomain.AssemblyResolve += this.AssemblyResolve;
        }
    
        public void Dispose() {
            System.AppDomain.CurrentDomain.AssemblyResolve -= this.AssemblyResolve;
        }
    
        public System.Collections.Generic.IEnumerable<string> SearchDirectories { 
            get {
                return _searchDirectories;
            }
        }
    
        public void SearchInDirectory(string path) {
            _searchDirectories.Add(path);
        }
    
        /// <summary>
        /// Assemblies loaded from memory report an empty Location, for which File.Exists is false,
        /// so nothing is added for them.
        /// </summary>
        public void SearchNearby(System.Reflection.Assembly assembly) {
            if (System.IO.File.Exists(assembly.Location)) {
                SearchInDirectory(System.IO.Path.GetDirectoryName(assembly.Location));
            }
        }
    
        /// <summary>
        /// Dynamic assemblies have no file, and Location can throw NotSupportedException for them,
        /// so both cases report false instead of failing the resolve.
        /// </summary>
        private bool TryGetAssemblyLocation(System.Reflection.Assembly assembly, out string location) {
            location = null;
            if (!assembly.IsDynamic) {
                try {
                    location = assembly.Location;
                    return true;
                }
                catch (System.NotSupportedException ) {
                }
            }
            return false;
        }
    
        private System.Reflection.Assembly AssemblyResolve(object sender, System.ResolveEventArgs e) {
            System.Reflection.AssemblyName name = new System.Reflection.AssemblyName(e.Name);
            string fileName = System.FormattableString.Invariant($"{name.Name}.dll");
            string fileNameExe = System.FormattableString.Invariant($"{name.Name}.exe");
            string requestingLocation;
            // RequestingAssembly can be null, for example when the load was not triggered from
            // another assembly's code; then only the search directories are probed.
            if ((e.RequestingAssembly != null) && TryGetAssemblyLocation(e.RequestingAssembly, out requestingLocation)) {
                if (System.IO.File.Exists(requestingLocation)) {
                    string directory = System.IO.Path.GetDirectoryName(requestingLocation);
                    string path = System.IO.Path.Combine(directory, fileName);
                    if (System.IO.File.Exists(path)) {
                        return System.Reflection.Assembly.LoadFrom(path);
                    }
                    path = System.IO.Path.Combine(directory, fileNameExe);
                    if (System.IO.File.Exists(path)) {
                        return System.Reflection.Assembly.LoadFrom(path);
                    }
                }
            }
            foreach (string searchDirectory in this._searchDirectories) {
                string path2 = System.IO.Path.Combine(searchDirectory, fileName);
                if (System.IO.File.Exists(path2)) {
                    return System.Reflection.Assembly.LoadFrom(path2);
                }
                path2 = System.IO.Path.Combine(searchDirectory, fileNameExe);
                if (System.IO.File.Exists(path2)) {
                    return System.Reflection.Assembly.LoadFrom(path2);
                }
            }
            return null;
        }
    }
}
namespace Nordeno.IO {
    public struct CopyDirectoryOptions {
        /// <summary>
        /// Left at the struct default: no cancellation, no flushing, no overwriting and no
        /// impersonation.
        /// </summary>
        public static readonly CopyDirectoryOptions Default;
    
        public System.Threading.CancellationToken CancellationToken { get; set; }
    
        public bool FlushToDisk { get; set; }
    
        public bool Overwrite { get; set; }
    
        /// <summary>
        /// When set, target folders and files are created under this identity while source files
        /// are still read under the caller's identity.
        /// </summary>
        public System.Security.Principal.WindowsIdentity UserIdentity { get; set; }
    }
    public static class DirectoryEx {
        /// <summary>
        /// Each pattern is either an existing directory, which lists all files, or a path ending in
        /// a file mask. "logs\*.txt" searches "logs" for "*.txt"; a bare "*.txt" has an empty
        /// directory name and is searched in ".". The result is a case-insensitive set, so a file
        /// matched by several patterns appears once and no order is promised.
        /// </summary>
        public static System.Collections.Generic.IEnumerable<string> BuildFileList(System.Collections.Generic.IEnumerable<string> patterns, bool recursive) {
            System.Collections.Generic.HashSet<string> fileList = new System.Collections.Generic.HashSet<string>(System.StringComparer.OrdinalIgnoreCase);
            foreach (string pattern in patterns) {
                bool useDirectory = System.IO.Directory.Exists(pattern);
                string dirName = useDirectory ? pattern : System.IO.Path.GetDirectoryName(pattern);
                if (dirName?.Length == 0) {
                    dirName = ".";
                }
                string fileName = useDirectory ? "*" : System.IO.Path.GetFileName(pattern);
                System.Collections.Generic.IEnumerable<string> files = System.IO.Directory.EnumerateFiles(dirName, fileName, recursive ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly);
                Nordeno.Linq.EnumerableEx.AddRange(fileList, files);
            }
            return fileList;
        }
    
        /// <summary>
        /// Walks every entry below the source, maps it onto the target by its relative path and
        /// creates folders or copies files; the cancellation token is checked before the walk and
        /// before each entry.
        /// </summary>
        public static void Copy(string sourceDirectory, string targetDirectory, CopyDirectoryOptions options) {
            options.CancellationToken.ThrowIfCancellationRequested();
            sourceDirectory = System.IO.Path.GetFullPath(sourceDirectory);
            System.Collections.Generic.IEnumerable<System.IO.FileSystemInfo> fileSystemList = new System.IO.DirectoryInfo(sourceDirectory).EnumerateFileSystemInfos("*", System.IO.SearchOption.AllDirectories);
            // Only the impersonated branch opens the target with this mode; the other branch
            // passes Overwrite straight to File.Copy, which has the same effect.
            System.IO.FileMode fileMode = options.Overwrite ? System.IO.FileMode.Create : System.IO.FileMode.CreateNew;
            // Trailing separators are trimmed before adding one, so "C:\src\" and "C:\src" both
            // give 7, and "C:\src\a\b.txt".Substring(7) yields "a\b.txt".
            int sourcePrefixLength = sourceDirectory.TrimEnd(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar).Length + 1;
            foreach (System.IO.FileSystemInfo fileSystemInfo in fileSystemList) {
                options.CancellationToken.ThrowIfCancellationRequested();
                bool isDirectory = fileSystemInfo.Attributes.HasFlag(System.IO.FileAttributes.Directory);
                string relativePath = fileSystemInfo.FullName.Substring(sourcePrefixLength);
                string targetPath = System.IO.Path.Combine(targetDirectory, relativePath);
                if (isDirectory) {
                    // With no identity the null-conditional yields null, and a using block over
                    // null disposes nothing, so the directory is created as the caller.
                    using (System.Security.Principal.WindowsImpersonationContext impersonationContext = options.UserIdentity?.Impersonate()) {
                        System.IO.Directory.CreateDirectory(targetPath);
                    }
                }
                else {
                    if (options.UserIdentity == null) {
                        // The parent is created even when the enumeration already produced it,
                        // because files and folders are not guaranteed to come in parent-first
                        // order.
                        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(targetPath));
                        System.IO.File.Copy(fileSystemInfo.FullName, targetPath, options.Overwrite);
                        if (options.FlushToDisk) {
                            Nordeno.IO.StreamHelper.FlushFileToDisk(targetPath);
                        }
                    }
                    else {
                        // The source is opened before impersonating so it is read with the
                        // caller's rights; FileShare.Delete lets others delete it while it is
                        // open.
                        using (System.IO.FileStream source = System.IO.File.Open(fileSystemInfo.FullName, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read | System.IO.FileShare.Delete)) {
                            System.IO.Stream dest;
                            // Impersonation is undone as soon as the target handle exists; the
                            // copy itself then runs as the caller through the already-opened
                            // handle.
                            using (System.Security.Principal.WindowsImpersonationContext impersonationContext = options.UserIdentity.Impersonate()) {
                                System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(targetPath));
                                dest = System.IO.File.Open(targetPath, fileMode, System.IO.FileAccess.Write, System.IO.FileShare.Delete);
                            }
                            using (dest) {
                                source.CopyTo(dest);
                                if (options.FlushToDisk) {
                                    Nordeno.IO.StreamHelper.FlushToDisk(dest);
                                }
                            }
                        }
                    }
                }
            }
        }
    
        public static string CreateTemporary() {
            return CreateTemporary(System.IO.Path.GetTempPath());
        }
    
        /// <summary>
        /// The base directory is created if missing, then random names are tried until one is newly
        /// created, so the returned path did not exist before this call.
        /// </summary>
        public static string CreateTemporary(string baseDirectory) {
            string absoluteTemporaryDirectory = System.IO.Directory.CreateDirectory(baseDirectory).FullName;
            string directory;
            do {
                directory = System.IO.Path.Combine(absoluteTemporaryDirectory, System.IO.Path.GetRandomFileName());
            } while (CreateOnce(directory) != Nordeno.IO.CreateDirectoryResult.Created);
            return directory;
        }
    
        public static Nordeno.IO.CreateDirectoryResult CreateOnce(string path) {
            // ERROR_ALREADY_EXISTS without kernel32: the managed check and create
            if (System.IO.Directory.Exists(path)) {
                return Nordeno.IO.CreateDirectoryResult.AlreadyExists;
            }
            System.IO.Directory.CreateDirectory(path);
            return Nordeno.IO.CreateDirectoryResult.Created;
        }
    
        /// <summary>
        /// An existing target is deleted non-recursively, which succeeds only when it is empty; a
        /// non-empty target makes Delete throw IOException, which is not caught here. A target that
        /// vanishes between the check and the delete is ignored.
        /// </summary>
        public static void Move(string sourceDirectory, string targetDirectory) {
            try {
                if (System.IO.Directory.Exists(targetDirectory)) {
                    System.IO.Directory.Delete(targetDirectory, false);
                }
            }
            catch (System.IO.DirectoryNotFoundException ) {
            }
            // Directory.Move throws IOException when it cannot rename, for example across volumes;
            // the fallback copies without overwriting and then deletes the source tree.
            try {
                System.IO.Directory.Move(sourceDirectory, targetDirectory);
            }
            catch (System.IO.IOException ) {
                Copy(sourceDirectory, targetDirectory, new CopyDirectoryOptions { Overwrite = false });
                System.IO.Directory.Delete(sourceDirectory, true);
            }
        }
    }
    public enum CreateDirectoryResult {
        Created,
        AlreadyExists
    }
    public static class FileHelper {
        /// <summary>
        /// Missing files are skipped; IO and access failures are only traced as warnings, so
        /// callers cannot tell whether the file was removed.
        /// </summary>
        public static void DeleteSafely(string path) {
            if (System.IO.File.Exists(path)) {
                try {
                    System.IO.File.Delete(path);
                }
                catch (System.Exception ex) when (ex is System.IO.IOException|| ex is System.UnauthorizedAccessException) {
                    System.Diagnostics.Trace.TraceWarning(ex.ToString());
                }
            }
        }
    }
    public static class StreamHelper {
        /// <summary>
        /// Seekable streams must be at position 0, so a partly consumed stream is rejected instead
        /// of being read from the middle; non-seekable streams are accepted as they are.
        /// </summary>
        private static void CheckBeforeReading(System.IO.Stream stream) {
            if (stream == null) {
                throw new System.ArgumentNullException("stream");
            }
            if ((stream.CanSeek && (stream.Position != 0L))) {
                throw new System.InvalidOperationException("Unexpected stream position.");
            }
        }
    
        public static byte[] ReadAllBytes(this System.IO.Stream stream) {
            CheckBeforeReading(stream);
            // A MemoryStream is copied directly into a new array without a copy loop.
            if ((stream is System.IO.MemoryStream)) {
                return ((System.IO.MemoryStream)(stream)).ToArray();
            }
            // For seekable streams the buffer is sized from Length up front; Convert.ToInt32
            // throws OverflowException for streams longer than int.MaxValue bytes.
            using (System.IO.MemoryStream dest = (stream.CanSeek ? new System.IO.MemoryStream(System.Convert.ToInt32(stream.Length)) : new System.IO.MemoryStream())) {
                stream.CopyTo(dest);
                return dest.ToArray();
            }
        }
    
        /// <summary>
        /// The encoding is detected from a byte order mark, and the reader disposes the passed
        /// stream when it is done.
        /// </summary>
        public static string ReadAllText(System.IO.Stream stream) {
            CheckBeforeReading(stream);
            using (System.IO.StreamReader sr = new System.IO.StreamReader(stream, true)) {
                return sr.ReadToEnd();
            }
        }
    
        public static string ReadAllText(System.IO.Stream stream, System.Text.Encoding encoding) {
            CheckBeforeReading(stream);
            using (System.IO.StreamReader sr = new System.IO.StreamReader(stream, encoding)) {
                return sr.ReadToEnd();
            }
        }
    
        /// <summary>
        /// Only FileStream supports Flush(true); any other stream type fails the cast with
        /// InvalidCastException.
        /// </summary>
        public static void FlushToDisk(System.IO.Stream stream) {
            ((System.IO.FileStream)(stream)).Flush(true);
        }
    
        public static void FlushToDisk(this System.IO.StreamWriter writer) {
            // The writer's own buffer is flushed first so its pending characters reach the
            // FileStream before the operating system is told to write to disk.
            writer.Flush();
            FlushToDisk(writer.BaseStream);
        }
    
        /// <summary>
        /// FileMode.Open requires the file to exist; opening for write is needed for Flush(true) to
        /// reach the operating system's buffers for that file.
        /// </summary>
        public static void FlushFileToDisk(string filePath) {
            using (System.IO.FileStream stream = new System.IO.FileStream(filePath, System.IO.FileMode.Open, System.IO.FileAccess.Write, System.IO.FileShare.Delete)) {
                stream.Flush(true);
            }
        }
    
        public static void FlushDirectoryToDisk(string directory, System.Threading.CancellationToken cancellationToken) {
            cancellationToken.ThrowIfCancellationRequested();
            System.Collections.Generic.IEnumerable<string> files = System.IO.Directory.EnumerateFiles(directory, "*", System.IO.SearchOption.AllDirectories);
            foreach (string file in files) {
                cancellationToken.ThrowIfCancellationRequested();
                FlushFileToDisk(file);
            }
        }
    }
}
namespace Nordeno.Diagnostics {
    public sealed class ConsoleCommandExecutor {
        public System.TimeSpan ExecuteTimeout { get; set; } = System.Threading.Timeout.InfiniteTimeSpan;
    
        public System.TimeSpan CloseTimeout { get; set; } = System.TimeSpan.FromMinutes(1);
    
        public string ApplicationFilePath { get; set; }
    
        public bool UseComSpec { get; set; }
    
        public string ApplicationArguments { get; set; }
    
        public string WorkingDirectory { get; set; }
    
        public event System.Diagnostics.DataReceivedEventHandler OutputDataReceived;
    
        public event System.Diagnostics.DataReceivedEventHandler ErrorDataReceived;
    
        public System.Threading.CancellationToken CancellationToken { get; set; }
    
        /// <summary>
        /// Starts the process, optionally streams stdout and stderr line by line to the subscribed
        /// handlers, then waits for exit, cancellation or ExecuteTimeout. On cancellation or
        /// timeout it asks the main window to close, waits up to CloseTimeout, and kills the
        /// process if it is still running. Cancellation then throws OperationCanceledException; a
        /// plain timeout falls through and returns the exit code of the process it killed.
        /// </summary>
        public int Execute() {
            using (System.Diagnostics.Process process = new System.Diagnostics.Process()) {
                // In ComSpec mode the command text goes entirely in ApplicationArguments, so a
                // separate application path is rejected.
                if (UseComSpec) {
                    if (ApplicationFilePath != null) {
                        throw new System.InvalidOperationException("Unexpected application file path.");
                    }
                    // Redirection requires UseShellExecute to be false, so the shell is used only
                    // when nobody listens to output.
                    process.StartInfo.UseShellExecute = (OutputDataReceived == null) && (ErrorDataReceived == null);
                    process.StartInfo.FileName = System.Environment.ExpandEnvironmentVariables("%ComSpec%");
                }
                else {
                    if (UseComSpec) {
                        throw new System.InvalidOperationException("Unexpected ComSpec usage.");
                    }
                    process.StartInfo.UseShellExecute = false;
                    process.StartInfo.FileName = ApplicationFilePath;
                }
                process.StartInfo.Arguments = ApplicationArguments;
                if (OutputDataReceived != null) {
                    process.StartInfo.RedirectStandardOutput = true;
                    process.OutputDataReceived += OutputDataReceived;
                }
                if (ErrorDataReceived != null) {
                    process.StartInfo.RedirectStandardError = true;
                    process.ErrorDataReceived += ErrorDataReceived;
                }
                // A console window is suppressed only when output is captured.
                process.StartInfo.CreateNoWindow = (OutputDataReceived != null) || (ErrorDataReceived != null);
                process.StartInfo.WorkingDirectory = WorkingDirectory;
                process.Start();
                if (OutputDataReceived != null) {
                    process.BeginOutputReadLine();
                }
                if (ErrorDataReceived != null) {
                    process.BeginErrorReadLine();
                }
                // Index 0 is the cancellation handle and index 1 the process handle; the order of
                // this array decides how r is read below.
                int r = System.Threading.WaitHandle.WaitAny(new System.Threading.WaitHandle[] {
                        CancellationToken.WaitHandle,
                        Zendeno.Utilities.GetWaitHandleFromWin32Handle(process.Handle)}, ExecuteTimeout);
                // 258 is WaitHandle.WaitTimeout, returned when ExecuteTimeout elapses before
                // either handle is signalled.
                if ((r == 0) || (r == 258)) {
                    try {
                        if (!process.HasExited && process.CloseMainWindow()) {
                            // The checked cast throws OverflowException for CloseTimeout values
                            // above int.MaxValue milliseconds; the default of one minute gives
                            // 60000.
                            process.WaitForExit(checked((int)CloseTimeout.TotalMilliseconds));
                        }
                        if (!process.HasExited) {
                            process.Kill();
                        }
                    }
                    catch (System.InvalidOperationException ex) {
                        System.Diagnostics.Trace.TraceWarning(ex.ToString());
                    }
                    CancellationToken.ThrowIfCancellationRequested();
                }
                // Waiting here after the timed wait also lets redirected output finish being
                // delivered before ExitCode is read.
                process.WaitForExit();
                return process.ExitCode;
            }
        }
    }
    public static class DebugHelper {
        public static void Verify(bool condition) {
        }
    
        public static void Verify(bool condition, string message) {
        }
    }
}
namespace Nordeno.Collections {
    public static class ArrayEx {
        /// <summary>
        /// Arrays are returned as the same instance, not copied. Other sequences are enumerated
        /// once by Any and again by ToArray, so a one-shot sequence would lose its first element.
        /// </summary>
        public static T[] GetNonEmptyOrNull<T>(this System.Collections.Generic.IEnumerable<T> source) {
            T[] array = source as T[];
            if (array != null) {
                return GetNonEmptyOrNull(array);
            }
            if (source == null || !System.Linq.Enumerable.Any(source)) {
                return null;
            }
            return System.Linq.Enumerable.ToArray(source);
        }
    
        public static T[] GetNonEmptyOrNull<T>(this T[] array) {
            if ((array == null) || (array.Length == 0)) {
                return null;
            }
            return array;
        }
    }
}
namespace Nordeno.Collections.Generic {
    public static class ComparerEx {
        /// <summary>
        /// Walks both dictionaries in key order like a merge. Example: a = {1:x, 2:y}, b = {2:z,
        /// 3:w} gives removed [1], updated [2] (y differs from z), added [3], and returns false.
        /// Values are compared with object.Equals, and true means all three lists are empty.
        /// </summary>
        public static bool AreEqual<TKey, TValue>(System.Collections.Generic.SortedDictionary<TKey, TValue> a, System.Collections.Generic.SortedDictionary<TKey, TValue> b, out System.Collections.Generic.IEnumerable<TKey> added, out System.Collections.Generic.IEnumerable<TKey> updated, out System.Collections.Generic.IEnumerable<TKey> removed) {
            // Both dictionaries must sort with an equal comparer, otherwise the merge walk would
            // pair keys in different orders.
            if (!object.Equals(a.Comparer, b.Comparer)) {
                throw new System.InvalidOperationException("Mismatched comparers.");
            }
            System.Collections.Generic.List<TKey> processingAdded = new System.Collections.Generic.List<TKey>();
            System.Collections.Generic.List<TKey> processingUpdated = new System.Collections.Generic.List<TKey>();
            System.Collections.Generic.List<TKey> processingRemoved = new System.Collections.Generic.List<TKey>();
            System.Collections.Generic.SortedDictionary<TKey, TValue>.Enumerator aEnumerator = a.GetEnumerator();
            System.Collections.Generic.SortedDictionary<TKey, TValue>.Enumerator bEnumerator = b.GetEnumerator();
            bool aReadable = aEnumerator.MoveNext();
            bool bReadable = bEnumerator.MoveNext();
            while (aReadable && bReadable) {
                int compare = a.Comparer.Compare(aEnumerator.Current.Key, bEnumerator.Current.Key);
                if (compare < 0) {
                    processingRemoved.Add(aEnumerator.Current.Key);
                    aReadable = aEnumerator.MoveNext();
                }
                else if (compare > 0) {
                    processingAdded.Add(bEnumerator.Current.Key);
                    bReadable = bEnumerator.MoveNext();
                }
                else {
                    if (!object.Equals(aEnumerator.Current.Value, bEnumerator.Current.Value)) {
                        processingUpdated.Add(aEnumerator.Current.Key);
                    }
                    aReadable = aEnumerator.MoveNext();
                    bReadable = bEnumerator.MoveNext();
                }
            }
            while (aReadable) {
                processingRemoved.Add(aEnumerator.Current.Key);
                aReadable = aEnumerator.MoveNext();
            }
            while (bReadable) {
                processingAdded.Add(bEnumerator.Current.Key);
                bReadable = bEnumerator.MoveNext();
            }
            added = processingAdded;
            updated = processingUpdated;
            removed = processingRemoved;
            return !System.Linq.Enumerable.Any(added) && !System.Linq.Enumerable.Any(updated) && !System.Linq.Enumerable.Any(removed);
        }
    
        /// <summary>
        /// Each old item is paired with the first new item the predicate accepts; old items with no
        /// match are removed, and new items that match no old item are added. newCollection is
        /// enumerated once per old item and oldCollection once per new item, so both must be
        /// re-enumerable and the cost grows with the product of their sizes. A new item matched by
        /// several old items appears in several pairs.
        /// </summary>
        public static void FindDifferences<TOldItem, TNewItem>(System.Collections.Generic.IEnumerable<TOldItem> oldCollection, System.Collections.Generic.IEnumerable<TNewItem> newCollection, System.Func<TOldItem, TNewItem, bool> equalityComparer, out System.Collections.Generic.IEnumerable<TOldItem> removedItems, out System.Collections.Generic.IEnumerable<System.Tuple<TOldItem, TNewItem>> updatedItems, out System.Collections.Generic.IEnumerable<TNewItem> adddedItems) {
            System.Collections.Generic.List<TOldItem> oldAndRemoved = new System.Collections.Generic.List<TOldItem>();
            System.Collections.Generic.List<System.Tuple<TOldItem, TNewItem>> oldAndUpdated = new System.Collections.Generic.List<System.Tuple<TOldItem, TNewItem>>();
            // Look for old items
            foreach (TOldItem oldItem in oldCollection) {
                bool matchFound = false;
                foreach (TNewItem newItem in newCollection) {
                    if (equalityComparer.Invoke(oldItem, newItem)) {
                        oldAndUpdated.Add(System.Tuple.Create(oldItem, newItem));
                        matchFound = true;
                        break;
                    }
                }
                if (!matchFound) {
                    oldAndRemoved.Add(oldItem);
                }
            }
            System.Collections.Generic.List<TNewItem> newAndAdded = new System.Collections.Generic.List<TNewItem>();
            // Look for new items
            foreach (TNewItem newItem in newCollection) {
                bool matchFound = false;
                foreach (TOldItem oldItem in oldCollection) {
                    if (equalityComparer.Invoke(oldItem, newItem)) {
                        matchFound = true;
                        break;
                    }
                }
                if (!matchFound) {
                    newAndAdded.Add(newItem);
                }
            }
            removedItems = oldAndRemoved;
            updatedItems = oldAndUpdated;
            adddedItems = newAndAdded;
        }
    }
}
namespace Nordeno.Security {
    /// <summary>
    /// Flags, but with None as 0, so ThrowOnFailure is the only bit that can be combined.
    /// </summary>
    [System.FlagsAttribute()]
    public enum AccessCheckOptions {
        None,
        ThrowOnFailure
    }
    /// <summary>
    /// Ordered from Untrusted (0) to System (4), so levels can be compared numerically.
    /// </summary>
    public enum SystemIntegrityLevel : int {
        Untrusted,
        Low,
        Medium,
        High,
        System
    }
    [System.FlagsAttribute()]
    public enum SystemMandatoryPolicy : int {
        NoWriteUp = 1,
        NoReadUp = 2,
        NoExecuteUp = 4
    }
    [System.FlagsAttribute()]
    public enum TokenMandatoryPolicy : uint {
        Off = 0,
        NoWriteUp = 1,
        NewProcessMin = 2,
        /// <summary>
        /// ValidMask is NoWriteUp | NewProcessMin, the two defined bits.
        /// </summary>
        ValidMask = 3
    }
}
namespace Zendeno {
    public static class Build {
        public const bool Debug = false;
    }
    /// <summary>
    /// Restricted to reference types; implementers supply the ordering through IComparer plus the
    /// two message predicates.
    /// </summary>
    public interface IMessageResequencerComparer<T> : System.Collections.Generic.IComparer<T> where T : class {
        bool IsHeader(T message);
    
        bool IsFollower(T followee, T follower);
    }
}
