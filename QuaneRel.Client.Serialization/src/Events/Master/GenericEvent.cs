/*
 * Master event wrapping a single value of any type T under code 0.
 */
namespace QuaneRel.Events.Master
{
	public class GenericEvent<T> : DataContract
	{
		[DataMember(Code = 0)]
		public T Value { get; set; }

		public GenericEvent(T value)
		{
			Value = value;
		}

		public GenericEvent()
		{
		}
	}
}
