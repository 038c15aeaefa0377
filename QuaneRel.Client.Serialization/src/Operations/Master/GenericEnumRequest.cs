
/*
 * Sends one int code under code 0 and exposes it as an enum of type T.
 */
namespace QuaneRel.Operations.Master
{
    public class GenericEnumRequest<T> : Operation
    {
        [DataMember(Code = 0)]
        public int Code { get; set; }

        public T Value
        {
            // Boxes the int and unboxes it as T. This works only when T is int or an enum based on
            // int; any other T throws InvalidCastException.
            get { return (T)(object)Code;}
            // Same limit in reverse: value is unboxed as int.
            set { Code = (int)(object)value; }
        }

        public GenericEnumRequest(T value)
        {
            Value = value;
        }

        public GenericEnumRequest()
        {
            
        }
    }
}
