/*
 * Empty abstract base that places event contracts under the serialization library's DataContract
 * type.
 */
namespace QuaneRel.Events
{
	public abstract class DataContract : QuaneRel.Client.Serialization.DataContract
	{
		protected DataContract()
		{
		}
	}
}
