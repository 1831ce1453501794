using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Nordeno.BuildProcessor.ClientTools {
    /// <summary>
    /// XmlSerializer round trips for capability documents.
    /// </summary>
    internal static class XmlIO {

        /// <summary>
        /// Writes a UTF-8 byte order mark and throws on invalid bytes instead of replacing them.
        /// </summary>
        private static readonly Encoding _defaultEncoding = new UTF8Encoding(true, true);

        /// <summary>
        /// Saves an object @a obj into file
        /// @param path Destination path and filename
        /// @param obj Object to serialize
        /// </summary>
        public static void SaveObjectToFile(string path, object obj) {
            // false overwrites an existing file rather than appending.
            using(var w = new StreamWriter(path, false, _defaultEncoding))
                SaveObject(w, obj);
        }

        /// <summary>
        /// Saves an object @a obj into the given stream
        /// @param stream Destination stream
        /// @param obj Object to serialize
        /// </summary>
        public static void SaveObjectToStream(Stream stream, object obj) {
            // Disposing the writer also closes the caller's stream.
            using (var w = new StreamWriter(stream, _defaultEncoding))
                SaveObject(w, obj);
        }

        /// <summary>
        /// Saves an object @a obj into string
        /// @param obj Object to serialize
        /// </summary>
        public static string SaveObjectToString(object obj) {
            // StringWriter reports UTF-16, so the XML declaration says utf-16, not the default
            // encoding.
            using(var w = new StringWriter(CultureInfo.InvariantCulture)) {
                SaveObject(w, obj);
                w.Flush();
                return w.ToString();
            }
        }

        private static void SaveObject(TextWriter writer, object obj) {
            // Uses the runtime type so a derived object serializes with all its members. A null
            // obj throws here.
            var s = new XmlSerializer(obj.GetType());
            s.Serialize(writer, obj);
        }

        /// <summary>
        /// Loads an object from XML content
        /// @tparam T Type of the object to load
        /// @param xmlContent XML document representing an object
        /// @retval deserialized object deserialized object from the string
        /// </summary>
        public static T LoadObjectFromString<T>(string xmlContent) {
            using(var r = new StringReader(xmlContent))
                return LoadObject<T>(r);
        }

        /// <summary>
        /// Loads an object from XML stream
        /// @tparam T Type of the object to load
        /// @param stream Stream representing an object
        /// @retval deserialized object deserialized object from the stream
        /// </summary>
        public static T LoadObjectFromStream<T>(Stream stream) {
            // Detects the encoding from a byte order mark, else reads UTF-8. Disposing the reader
            // closes the stream.
            using (var r = new StreamReader(stream, true))
                return LoadObject<T>(r);
        }

        private static T LoadObject<T>(TextReader reader) {
            var s = new XmlSerializer(typeof(T));
            // Malformed XML or a root that does not match T throws InvalidOperationException.
            return (T)s.Deserialize(reader);
        }
    }
}
