namespace Zendeno {
    public static partial class Utilities {
        /// <summary>
        /// How <see cref="ExecuteWithRecovery"/> retries: the number of attempts, the pause between them and which errors are worth a retry.
        /// </summary>
        public sealed class ExecuteWithRecoveryOptions {
            public int Attempts { get; set; } = 1;

            public System.TimeSpan IntervalBetweenAttempts { get; set; }

            public System.Func<System.Exception, bool> ErrorFilter { get; set; }
        }

        /// <summary>
        /// Runs the action, running it again after the interval while it fails with an error the filter accepts and attempts remain.
        /// </summary>
        public static void ExecuteWithRecovery(System.Action action, ExecuteWithRecoveryOptions options) {
            for (int attempt = 1; ; ++attempt) {
                try {
                    action();
                    return;
                }
                catch (System.Exception e) when (attempt < options.Attempts && (options.ErrorFilter == null || options.ErrorFilter(e))) {
                    System.Threading.Thread.Sleep(options.IntervalBetweenAttempts);
                }
            }
        }

        public static bool IsUncPath(string path) {
            return System.Uri.TryCreate(path, System.UriKind.Absolute, out System.Uri uri) && uri.IsUnc;
        }

        /// <summary>
        /// The path with a directory separator at its end.
        /// </summary>
        public static string PathAddBackslash(string path) {
            return path.EndsWith(System.IO.Path.DirectorySeparatorChar.ToString(), System.StringComparison.Ordinal) || path.EndsWith(System.IO.Path.AltDirectorySeparatorChar.ToString(), System.StringComparison.Ordinal)
                ? path : path + System.IO.Path.DirectorySeparatorChar;
        }

        /// <summary>
        /// Makes the file paths relative to the deepest directory they all lie in.
        /// </summary>
        public static void StripCommonPath(ref string[] paths) {
            string[][] parts = System.Linq.Enumerable.ToArray(System.Linq.Enumerable.Select(paths, p => p.Split(System.IO.Path.DirectorySeparatorChar, System.IO.Path.AltDirectorySeparatorChar)));
            int common = 0;
            while (parts.Length > 0 && System.Linq.Enumerable.All(parts, p => p.Length - 1 > common && string.Equals(p[common], parts[0][common], System.StringComparison.OrdinalIgnoreCase))) {
                ++common;
            }
            for (int i = 0; i < paths.Length; ++i) {
                paths[i] = string.Join(System.IO.Path.DirectorySeparatorChar.ToString(), parts[i], common, parts[i].Length - common);
            }
        }

        /// <summary>
        /// The architecture a PE image runs on: MSIL for an assembly that runs on any, else the machine of its header.
        /// </summary>
        public static System.Reflection.ProcessorArchitecture GetPEImageProcessorArchitecture(string path) {
            try {
                return System.Reflection.AssemblyName.GetAssemblyName(path).ProcessorArchitecture;
            }
            catch (System.BadImageFormatException) {
                using (var reader = new System.IO.BinaryReader(System.IO.File.OpenRead(path))) {
                    reader.BaseStream.Position = 0x3C;
                    reader.BaseStream.Position = reader.ReadInt32() + 4;
                    switch (reader.ReadUInt16()) {
                        case 0x014C: return System.Reflection.ProcessorArchitecture.X86;
                        case 0x8664: return System.Reflection.ProcessorArchitecture.Amd64;
                        case 0x0200: return System.Reflection.ProcessorArchitecture.IA64;
                        case 0x01C4: return System.Reflection.ProcessorArchitecture.Arm;
                        default: return System.Reflection.ProcessorArchitecture.None;
                    }
                }
            }
        }

        public static System.Reflection.ProcessorArchitecture GetProcessProcessorArchitecture() {
            return System.Environment.Is64BitProcess ? System.Reflection.ProcessorArchitecture.Amd64 : System.Reflection.ProcessorArchitecture.X86;
        }
    }
}
