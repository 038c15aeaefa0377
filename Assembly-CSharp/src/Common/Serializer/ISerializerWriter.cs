/*
 * Token-level writer: objects and arrays open and close with paired Begin and End calls, property
 * names come before their values, and nullable overloads take numbers.
 */
namespace Common.Serializer
{
    public interface ISerializerWriter
    {
        void BeginArray();
        void BeginObject();

        void EndArray();
        void EndObject();

        void WritePropertyName(string propName);
        void WriteValue(string value);
        void WriteValue(object value);
        void WriteValue(int? value);
        void WriteValue(long? value);
        void WriteValue(double? value);
    }
}
