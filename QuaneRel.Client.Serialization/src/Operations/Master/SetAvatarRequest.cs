/*
 * Request setting the user's avatar to the given string.
 */
namespace QuaneRel.Operations.Master
{
	public class SetAvatarRequest : Operation
	{
		public SetAvatarRequest()
		{
		}

		[DataMember(Code = 0)]
		public string Avatar
		{
			get;
			set;
		}
	}
}
