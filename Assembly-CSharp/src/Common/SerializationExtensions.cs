using System;
using System.IO;
using System.IO.Compression;

namespace Common
{
    /// <summary>
    /// Reads and writes serialized objects as files, optionally gzip-compressed.
    /// </summary>
    public static class SerializationExtensions
    {
        /// <summary>
        /// Creates the file's folder when it is missing and replaces an existing file.
        /// </summary>
        public static void ToJsonFile(this object value, string path, bool compressed)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            using (var file = File.Create(path))
            {
                Serialization.Json.Serialize(compressed ? new GZipStream(file, CompressionMode.Compress) : (Stream)file, value);
            }
        }

        public static object DeSerializeFromFile(this Serialization.Format format, string path, Type type, bool compressed)
        {
            using (var file = File.OpenRead(path))
            {
                return format.DeSerialize(compressed ? new GZipStream(file, CompressionMode.Decompress) : (Stream)file, type);
            }
        }
    }
}
