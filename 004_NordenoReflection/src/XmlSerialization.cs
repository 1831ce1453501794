/*
 * Wraps XmlSerializer for three jobs: loading a T from a file, writing an object to a string, and
 * saving to a file by writing a temporary copy and swapping it in. Saving builds the serializer
 * from the object's runtime type, while loading builds it from T.
 */
namespace Zendeno {
    /// <summary>
    /// Saves objects to XML files and strings and loads them back with the XML serializer.
    /// </summary>
    public static class XmlSerialization {
        /// <summary>
        /// How a file is replaced: written to "path.tmp" first, then swapped in (keeping "path.bak" when asked).
        /// </summary>
        public sealed class SaveToFileOptions {
            public System.TimeSpan AttemptDelay { get; set; }
            public int Attempts { get; set; } = 1;
            public bool CreateBackup { get; set; }
            public bool FlushToDisk { get; set; }
        }

        public static T LoadObjectFromXmlFile<T>(string path) {
            // Sharing Read and Delete lets other readers, and a delete or rename of the file,
            // proceed while it is being read.
            using (System.IO.FileStream stream = new System.IO.FileStream(path, System.IO.FileMode.Open, System.IO.FileAccess.Read, System.IO.FileShare.Read | System.IO.FileShare.Delete)) {
                return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(stream);
            }
        }

        public static string SaveObjectToXmlString(object obj) {
            using (System.IO.StringWriter writer = new System.IO.StringWriter(System.Globalization.CultureInfo.InvariantCulture)) {
                new System.Xml.Serialization.XmlSerializer(obj.GetType()).Serialize(writer, obj);
                return writer.ToString();
            }
        }

        public static void SaveObjectToXmlFile(string path, object obj, SaveToFileOptions options) {
            string temporaryPath = path + ".tmp";
            // GetFullPath gives a bare file name a directory for GetDirectoryName. CreateDirectory
            // does nothing when the directory already exists.
            System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(path)));
            using (System.IO.FileStream stream = new System.IO.FileStream(temporaryPath, System.IO.FileMode.Create, System.IO.FileAccess.Write, System.IO.FileShare.None)) {
                new System.Xml.Serialization.XmlSerializer(obj.GetType()).Serialize(stream, obj);
                // With FlushToDisk, Flush(true) also pushes operating-system buffers to the disk
                // before the swap.
                stream.Flush(options.FlushToDisk);
            }
            // Only the swap is retried; the temporary file is written once. With Attempts 3, there
            // are up to two sleeps of AttemptDelay. A failure on the last attempt propagates and
            // leaves "path.tmp" behind.
            for (int attempt = 1; ; attempt++) {
                try {
                    if (System.IO.File.Exists(path)) {
                        // A null backup name makes Replace keep no backup copy.
                        System.IO.File.Replace(temporaryPath, path, options.CreateBackup ? path + ".bak" : null);
                    }
                    else {
                        // With no existing target, the temporary file is simply renamed into
                        // place.
                        System.IO.File.Move(temporaryPath, path);
                    }
                    return;
                }
                catch (System.Exception e) when ((e is System.IO.IOException || e is System.UnauthorizedAccessException) && attempt < options.Attempts) {
                    // Another process (a reader, a virus scanner) holds the file: try again a little later.
                    System.Threading.Thread.Sleep(options.AttemptDelay);
                }
            }
        }
    }
}
