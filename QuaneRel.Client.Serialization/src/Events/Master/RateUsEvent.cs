/*
 * Empty master event; receiving this type is the whole message.
 */
namespace QuaneRel.Events.Master
{
	public class RateUsEvent : DataContract
	{
	}
}
