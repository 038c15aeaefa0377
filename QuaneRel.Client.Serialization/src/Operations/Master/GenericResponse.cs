
/*
 * Wraps one optional value of any type under code 0.
 */
namespace QuaneRel.Operations.Master
{
    public class GenericResponse<T>
    {
        [DataMember(Code = 0, IsOptional = true)]
        public T Data { get; set; }

        /// <summary>
        /// A null data value is stored as null.
        /// </summary>
        public GenericResponse(T data)
        {
            Data = data;
        }

        public GenericResponse()
        {
        }
    }
}
