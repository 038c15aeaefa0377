/*
 * Lets a type read and write itself through the serializer reader and writer interfaces.
 */
namespace Common.Serializer
{
	public interface ISerializationCustomConverter
	{
		void DeserializeSelf(ISerializerReader reader);
		void SerializeSelf(ISerializerWriter writer);
	}
}
