/*
 * Subclass of the serialization library's DataMemberAttribute for the event namespace, adding
 * nothing of its own.
 */
namespace QuaneRel.Events
{
	public class DataMemberAttribute : QuaneRel.Client.Serialization.DataMemberAttribute
	{
		public DataMemberAttribute()
		{
		}
	}
}
