// Stand-in for the Photon wire protocol: one codec that the client peer and the game's server stand-in both use.
//
// Protocol note. One TCP connection per peer. Each message is a frame: a 4-byte little-endian length (of what follows), one kind
// byte (MessageKind; bit 0x80 = the payload is encrypted) and the payload. Kinds: Request (client -> server) = operation code +
// parameter table; Response = operation code, short return code, debug message (a value), parameter table; Event = event code +
// parameter table; Ping (client -> server) = the client's tick count, answered by Pong with the same bytes (round-trip time);
// KeyExchange (client -> server) = the client's Diffie-Hellman public key, answered by KeyExchangeResponse = the server's public
// key; both sides then hold the same AES key (PeerCrypto) and may send Request/Response/Event frames encrypted.
// A parameter table is a short count and, per entry, a byte key and a value. A value is a type tag and its data: null, byte, bool,
// short, int, long, float, double, string, byte[], a typed array (element type, count, values), a typed dictionary (key type,
// value type, count, pairs) or a custom type registered with RegisterType (code, length, the bytes its serializer made).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;

namespace ExitGames.Client.Photon
{
    public delegate byte[] SerializeMethod(object customObject);

    public delegate object DeserializeMethod(byte[] serializedCustomObject);

    public enum MessageKind : byte
    {
        Request = 1,
        Response = 2,
        Event = 3,
        Ping = 4,
        Pong = 5,
        KeyExchange = 6,
        KeyExchangeResponse = 7,
        Encrypted = 0x80,
    }

    public static class Protocol
    {
        private enum Tag : byte
        {
            Null, Byte, Bool, Short, Int, Long, Float, Double, String, ByteArray, Array, Dictionary, Object, Custom
        }

        private class CustomType
        {
            public Type Type;
            public byte Code;
            public SerializeMethod Serialize;
            public DeserializeMethod Deserialize;
        }

        private static readonly object _typesLock = new object();
        private static readonly Dictionary<Type, CustomType> _typesByType = new Dictionary<Type, CustomType>();
        private static readonly Dictionary<byte, CustomType> _typesByCode = new Dictionary<byte, CustomType>();

        /// <summary>
        /// Registers a type that travels as the bytes of its own serializer; false when the type or the code is taken.
        /// </summary>
        public static bool RegisterType(Type type, byte code, SerializeMethod serialize, DeserializeMethod deserialize)
        {
            lock (_typesLock)
            {
                if (_typesByType.ContainsKey(type) || _typesByCode.ContainsKey(code))
                    return false;
                var customType = new CustomType { Type = type, Code = code, Serialize = serialize, Deserialize = deserialize };
                _typesByType.Add(type, customType);
                _typesByCode.Add(code, customType);
                return true;
            }
        }

        public static void WriteFrame(Stream stream, MessageKind kind, byte[] payload)
        {
            var frame = new byte[5 + payload.Length];
            BitConverter.GetBytes(payload.Length + 1).CopyTo(frame, 0);
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(frame, 0, 4);
            frame[4] = (byte)kind;
            payload.CopyTo(frame, 5);
            stream.Write(frame, 0, frame.Length);
            stream.Flush();
        }

        /// <summary>
        /// Reads one frame; false when the stream ended between frames.
        /// </summary>
        public static bool ReadFrame(Stream stream, out MessageKind kind, out byte[] payload)
        {
            kind = 0;
            payload = null;
            var header = new byte[5];
            if (!ReadExactly(stream, header, 4))
                return false;
            if (!BitConverter.IsLittleEndian)
                Array.Reverse(header, 0, 4);
            var length = BitConverter.ToInt32(header, 0);
            if (length < 1)
                throw new InvalidDataException("Bad frame length " + length);
            var body = new byte[length];
            if (!ReadExactly(stream, body, length))
                throw new EndOfStreamException("Connection closed inside a frame");
            kind = (MessageKind)body[0];
            payload = new byte[length - 1];
            Buffer.BlockCopy(body, 1, payload, 0, payload.Length);
            return true;
        }

        private static bool ReadExactly(Stream stream, byte[] buffer, int count)
        {
            var read = 0;
            while (read < count)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n <= 0)
                {
                    if (read == 0)
                        return false;
                    throw new EndOfStreamException("Connection closed inside a frame");
                }
                read += n;
            }
            return true;
        }

        public static byte[] EncodeRequest(OperationRequest request)
        {
            return Encode(w =>
            {
                w.Write(request.OperationCode);
                WriteTable(w, request.Parameters);
            });
        }

        public static OperationRequest DecodeRequest(byte[] payload)
        {
            var r = new BinaryReader(new MemoryStream(payload));
            return new OperationRequest { OperationCode = r.ReadByte(), Parameters = ReadTable(r) };
        }

        public static byte[] EncodeResponse(OperationResponse response)
        {
            return Encode(w =>
            {
                w.Write(response.OperationCode);
                w.Write(response.ReturnCode);
                WriteObject(w, response.DebugMessage);
                WriteTable(w, response.Parameters);
            });
        }

        public static OperationResponse DecodeResponse(byte[] payload)
        {
            var r = new BinaryReader(new MemoryStream(payload));
            return new OperationResponse
            {
                OperationCode = r.ReadByte(),
                ReturnCode = r.ReadInt16(),
                DebugMessage = (string)ReadObject(r),
                Parameters = ReadTable(r)
            };
        }

        public static byte[] EncodeEvent(EventData eventData)
        {
            return Encode(w =>
            {
                w.Write(eventData.Code);
                WriteTable(w, eventData.Parameters);
            });
        }

        public static EventData DecodeEvent(byte[] payload)
        {
            var r = new BinaryReader(new MemoryStream(payload));
            return new EventData { Code = r.ReadByte(), Parameters = ReadTable(r) };
        }

        /// <summary>
        /// Payloads are built with BinaryWriter, so every number in them is little-endian and each
        /// string carries BinaryWriter's 7-bit-encoded length prefix, unlike Photon's own
        /// serializer, which writes its numbers big-endian.
        /// </summary>
        private static byte[] Encode(Action<BinaryWriter> write)
        {
            var ms = new MemoryStream();
            using (var w = new BinaryWriter(ms))
                write(w);
            return ms.ToArray();
        }

        private static void WriteTable(BinaryWriter w, Dictionary<byte, object> table)
        {
            w.Write((short)(table == null ? 0 : table.Count));
            if (table == null)
                return;
            foreach (var pair in table)
            {
                w.Write(pair.Key);
                WriteObject(w, pair.Value);
            }
        }

        private static Dictionary<byte, object> ReadTable(BinaryReader r)
        {
            var count = r.ReadInt16();
            var table = new Dictionary<byte, object>(count);
            for (var i = 0; i < count; i++)
            {
                var key = r.ReadByte();
                table[key] = ReadObject(r);
            }
            return table;
        }

        public static void WriteObject(BinaryWriter w, object value)
        {
            if (value == null)
            {
                w.Write((byte)Tag.Null);
                return;
            }
            var type = value.GetType();
            WriteType(w, type);
            var customType = FindCustomType(type);
            if (customType != null)
            {
                var bytes = customType.Serialize(value);
                w.Write(bytes.Length);
                w.Write(bytes);
                return;
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte: w.Write((byte)value); return;
                case TypeCode.Boolean: w.Write((bool)value); return;
                case TypeCode.Int16: w.Write((short)value); return;
                case TypeCode.Int32: w.Write((int)value); return;
                case TypeCode.Int64: w.Write((long)value); return;
                case TypeCode.Single: w.Write((float)value); return;
                case TypeCode.Double: w.Write((double)value); return;
                case TypeCode.String: w.Write((string)value); return;
            }
            if (type == typeof(byte[]))
            {
                var bytes = (byte[])value;
                w.Write(bytes.Length);
                w.Write(bytes);
            }
            else if (type.IsArray)
            {
                var array = (Array)value;
                w.Write(array.Length);
                foreach (var item in array)
                    WriteObject(w, item);
            }
            else
            {
                var dictionary = (IDictionary)value;
                w.Write(dictionary.Count);
                foreach (DictionaryEntry entry in dictionary)
                {
                    WriteObject(w, entry.Key);
                    WriteObject(w, entry.Value);
                }
            }
        }

        public static object ReadObject(BinaryReader r)
        {
            var type = ReadType(r);
            if (type == null)
                return null;
            var customType = FindCustomType(type);
            if (customType != null)
                return customType.Deserialize(r.ReadBytes(r.ReadInt32()));
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte: return r.ReadByte();
                case TypeCode.Boolean: return r.ReadBoolean();
                case TypeCode.Int16: return r.ReadInt16();
                case TypeCode.Int32: return r.ReadInt32();
                case TypeCode.Int64: return r.ReadInt64();
                case TypeCode.Single: return r.ReadSingle();
                case TypeCode.Double: return r.ReadDouble();
                case TypeCode.String: return r.ReadString();
            }
            if (type == typeof(byte[]))
                return r.ReadBytes(r.ReadInt32());
            if (type.IsArray)
            {
                var array = Array.CreateInstance(type.GetElementType(), r.ReadInt32());
                for (var i = 0; i < array.Length; i++)
                    array.SetValue(ReadObject(r), i);
                return array;
            }
            var dictionary = (IDictionary)Activator.CreateInstance(type);
            var count = r.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var key = ReadObject(r);
                dictionary[key] = ReadObject(r);
            }
            return dictionary;
        }

        private static CustomType FindCustomType(Type type)
        {
            lock (_typesLock)
            {
                CustomType customType;
                return _typesByType.TryGetValue(type, out customType) ? customType : null;
            }
        }

        private static void WriteType(BinaryWriter w, Type type)
        {
            var customType = FindCustomType(type);
            if (customType != null)
            {
                w.Write((byte)Tag.Custom);
                w.Write(customType.Code);
                return;
            }
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Byte: w.Write((byte)Tag.Byte); return;
                case TypeCode.Boolean: w.Write((byte)Tag.Bool); return;
                case TypeCode.Int16: w.Write((byte)Tag.Short); return;
                case TypeCode.Int32: w.Write((byte)Tag.Int); return;
                case TypeCode.Int64: w.Write((byte)Tag.Long); return;
                case TypeCode.Single: w.Write((byte)Tag.Float); return;
                case TypeCode.Double: w.Write((byte)Tag.Double); return;
                case TypeCode.String: w.Write((byte)Tag.String); return;
            }
            if (type == typeof(object))
                w.Write((byte)Tag.Object);
            else if (type == typeof(byte[]))
                w.Write((byte)Tag.ByteArray);
            else if (type.IsArray && type.GetArrayRank() == 1)
            {
                w.Write((byte)Tag.Array);
                WriteType(w, type.GetElementType());
            }
            else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                w.Write((byte)Tag.Dictionary);
                WriteType(w, type.GetGenericArguments()[0]);
                WriteType(w, type.GetGenericArguments()[1]);
            }
            else
                throw new NotSupportedException("Type " + type + " can't be sent: register it with PhotonPeer.RegisterType");
        }

        /// <summary>
        /// Reads a type written by WriteType; null for the null tag.
        /// </summary>
        private static Type ReadType(BinaryReader r)
        {
            var tag = (Tag)r.ReadByte();
            switch (tag)
            {
                case Tag.Null: return null;
                case Tag.Byte: return typeof(byte);
                case Tag.Bool: return typeof(bool);
                case Tag.Short: return typeof(short);
                case Tag.Int: return typeof(int);
                case Tag.Long: return typeof(long);
                case Tag.Float: return typeof(float);
                case Tag.Double: return typeof(double);
                case Tag.String: return typeof(string);
                case Tag.Object: return typeof(object);
                case Tag.ByteArray: return typeof(byte[]);
                case Tag.Array: return ReadType(r).MakeArrayType();
                case Tag.Dictionary: return typeof(Dictionary<,>).MakeGenericType(ReadType(r), ReadType(r));
                case Tag.Custom:
                    var code = r.ReadByte();
                    lock (_typesLock)
                    {
                        CustomType customType;
                        if (_typesByCode.TryGetValue(code, out customType))
                            return customType.Type;
                    }
                    throw new InvalidDataException("Unknown custom type code " + code);
                default:
                    throw new InvalidDataException("Unknown type tag " + tag);
            }
        }
    }
}
