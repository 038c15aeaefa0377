using System;
using System.IO;
using ProtoBuf.Meta;

namespace QuaneRel.Utils
{
    /// <summary>
    /// Protobuf serialization of one contract type, to bytes or to a Base64 string.
    /// </summary>
    public class ProtobufSerializer<T>
    {
        private readonly RuntimeTypeModel _model;

        public ProtobufSerializer()
        {
            _model = TypeModel.Create();
            _model.AutoCompile = false;
        }

        public byte[] SerializeToBytes(T value)
        {
            using (var ms = new MemoryStream())
            {
                _model.Serialize(ms, value);
                return ms.ToArray();
            }
        }

        public string Serialize(T value)
        {
            return Convert.ToBase64String(SerializeToBytes(value));
        }

        public T Deserialize(byte[] data)
        {
            using (var ms = new MemoryStream(data))
            {
                return (T)_model.Deserialize(ms, null, typeof(T));
            }
        }

        public T Deserialize(string data)
        {
            return Deserialize(Convert.FromBase64String(data));
        }
    }
}
