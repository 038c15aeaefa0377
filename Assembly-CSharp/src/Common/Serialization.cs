/*
 * Offers two serializers behind the Format base class, both built on Newtonsoft.Json: JsonFormat
 * reads and writes JSON text, BsonFormat binary BSON. Callers pick one through the static Json and
 * Bson fields; BsonFormat's string overload decodes Base64 and goes through its stream overload.
 * Each stream method disposes its reader or writer, and with it the stream passed in.
 */
using System;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Bson;

namespace Common
{
    /// <summary>
    /// The serializers of the game's own data: JSON text and BSON (given as Base64 in text).
    /// </summary>
    public static class Serialization
    {
        /// <summary>
        /// The formats keep no state, so one shared instance of each serves all callers.
        /// </summary>
        public static readonly Format Json = new JsonFormat();
        public static readonly Format Bson = new BsonFormat();

        public abstract class Format
        {
            public abstract object DeSerialize(Stream stream, Type type);

            public abstract void Serialize(Stream stream, object value);

            public abstract object DeSerialize(string data, Type type);
        }

        private class JsonFormat : Format
        {
            public override object DeSerialize(Stream stream, Type type)
            {
                using (var reader = new StreamReader(stream))
                {
                    return JsonSerializer.CreateDefault().Deserialize(reader, type);
                }
            }

            public override void Serialize(Stream stream, object value)
            {
                using (var writer = new StreamWriter(stream))
                {
                    // Output is complete only once the writer is disposed, which flushes the text
                    // and closes the stream, for ToJsonFile the gzip stream and then the file.
                    JsonSerializer.CreateDefault().Serialize(writer, value);
                }
            }

            /// <summary>
            /// A member of an abstract type (a tutorial's conditions and waiters) names its class in "$type".
            /// </summary>
            public override object DeSerialize(string data, Type type)
            {
                // The stream overloads are not given TypeNameHandling.Auto; only this string
                // overload sets it.
                return JsonConvert.DeserializeObject(data, type, new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.Auto });
            }
        }

        private class BsonFormat : Format
        {
            public override object DeSerialize(Stream stream, Type type)
            {
                using (var reader = new BsonReader(stream))
                {
                    return JsonSerializer.CreateDefault().Deserialize(reader, type);
                }
            }

            public override void Serialize(Stream stream, object value)
            {
                using (var writer = new BsonWriter(stream))
                {
                    JsonSerializer.CreateDefault().Serialize(writer, value);
                }
            }

            public override object DeSerialize(string data, Type type)
            {
                // Invalid Base64 throws a FormatException before any reading; the MemoryStream is
                // closed with the BsonReader by the stream overload.
                return DeSerialize(new MemoryStream(Convert.FromBase64String(data)), type);
            }
        }
    }
}
