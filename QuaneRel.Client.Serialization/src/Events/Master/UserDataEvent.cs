/*
 * Master event carrying a user as an already serialized byte array.
 */
namespace QuaneRel.Events.Master
{
	public class UserDataEvent : DataContract
	{
		[DataMember(Code = 0)]
		public byte[] SerializedUser { get; set; }
	}
}
