/*
 * Two serializer contracts: one that works on streams, and a generic one that extends it and also
 * converts objects to and from an in-memory TData form.
 */
using System;
using System.IO;

namespace Common.Serializer
{
    // used for cached serializer
    public interface ISerializerSlim<TData> : ISerializerSlim
    {
        object DeSerialize(TData data, Type targetType);
        TData Serialize(object target);
    }

    public interface ISerializerSlim
    {
        object DeSerializeFromStream(Stream inputStream, Type type);
        void SerializeToStream(Stream outputStream, object data);
    }
}
