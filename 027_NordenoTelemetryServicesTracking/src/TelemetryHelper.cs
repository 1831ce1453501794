using System;
using System.IO;
using System.Text;
using System.Xml.Serialization;

namespace Nordeno.TelemetryServices.Tracking
{
    /// <summary>
    /// Helps with tracking telemetry.
    /// </summary>
    static class TelemetryHelper
    {
       /// <summary>
       /// Writes a UTF-8 byte-order mark, and throws on invalid characters instead of substituting
       /// them.
       /// </summary>
       private static readonly Encoding _defaultXmlEncoding = new UTF8Encoding(true, true);

        /// <summary>
        /// Generates a new unique identifier.
        /// </summary>
        /// <returns>A unique identifier.</returns>
        public static string GenerateUniqueId()
        {
            // Sixteen GUID bytes become 24 Base64 characters ending in "==". The result may
            // contain '+' and '/'.
            return Convert.ToBase64String(Guid.NewGuid().ToByteArray(), Base64FormattingOptions.None);
        }

        /// <summary>
        /// Serializes an object as an XML file.
        /// </summary>
        /// <param name="filePath">The path to the file to create.</param>
        /// <param name="obj">The object to serialize.</param>
        public static void SaveObjectToXmlFile(string filePath, object obj)
        {
            // FileMode.Create truncates an existing file. FileShare.Delete lets another process
            // delete the file while it is being written.
            using (var fileStream = File.Open(filePath, FileMode.Create, FileAccess.Write, FileShare.Delete))
            using (var streamWriter = new StreamWriter(fileStream, _defaultXmlEncoding))
            {
                XmlSerializer serializer = new XmlSerializer(obj.GetType());
                serializer.Serialize(streamWriter, obj);
            }
        }

        /// <summary>
        /// Loads an object from an XML file.
        /// </summary>
        /// <typeparam name="T">The type of the object to deserialize.</typeparam>
        /// <param name="filePath">The path to the file to read.</param>
        /// <returns>The deserialized object.</returns>
        public static T LoadObjectFromXmlFile<T>(string filePath)
        {
            using (var fileStream = File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.Read | FileShare.Delete))
            using (var streamReader = new StreamReader(fileStream, true))
            {
                XmlSerializer serializer = new XmlSerializer(typeof(T));
                return (T)serializer.Deserialize(streamReader);
            }
        }

        /// <summary>
        /// Gets the total number of bytes available on all fixed drives of the current system.
        /// </summary>
        /// <returns>The total number of bytes.</returns>
        public static long GetTotalStorageSpace()
        {
            var result = 0L;
            // Drives that are not ready are skipped before TotalSize is read. checked makes an
            // overflowing sum throw OverflowException instead of wrapping.
            foreach (var driveInfo in DriveInfo.GetDrives())
                if (driveInfo.DriveType == DriveType.Fixed && driveInfo.IsReady)
                    result = checked(result + driveInfo.TotalSize);
            return result;
        }
    }
}
