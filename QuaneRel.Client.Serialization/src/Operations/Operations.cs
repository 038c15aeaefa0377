/*
 * Defines two request messages in the Master namespace, each with one attribute-tagged member, a
 * parameterless constructor and a constructor that sets that member.
 */
using AqlaSerializer;
using SlimMath;

namespace QuaneRel.Operations
{
    namespace Master
    {
        public class DeleteAuthTokenRequest : Operation
        {
            #region Operation Serialization

            /// <summary>
            /// With this constructor Id stays 0 until it is set.
            /// </summary>
            public DeleteAuthTokenRequest() { }
            public DeleteAuthTokenRequest(int id)
            {
                this.Id = id;
            }

            [DataMember(Code = 0)]
            public int Id { get; set; }

            #endregion
        }

        public class GenericRequest<T> : Operation
        {
            #region Operation Serialization

            /// <summary>
            /// With this constructor Data holds default(T), such as null for a reference type or 0
            /// for int.
            /// </summary>
            public GenericRequest() { }
            public GenericRequest(T data)
            {
                this.Data = data;
            }

            [DataMember(Code = 0, IsOptional = true)]
            public T Data { get; set; }

            #endregion
        }

    }

}
