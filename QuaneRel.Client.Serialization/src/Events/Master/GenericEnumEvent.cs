/*
 * Master event carrying a value of type T as an int code under code 0.
 */
namespace QuaneRel.Events.Master
{
	public class GenericEnumEvent<T> : DataContract
	{
		[DataMember(Code = 0)]
		public int Code { get; set; }

		public T Value
		{
			// Unboxing through object works only when T is int or an enum whose underlying type is
			// int; any other T throws InvalidCastException in both directions.
			get { return (T)(object)Code; }
			set { Code = (int)(object)value; }
		}

		public GenericEnumEvent(T value)
		{
			Value = value;
		}

		public GenericEnumEvent()
		{
		}
	}
}
