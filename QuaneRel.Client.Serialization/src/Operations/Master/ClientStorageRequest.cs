/*
 * Asks for the values stored for the given keys in the client's storage.
 */
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;

namespace QuaneRel.Operations.Master
{
    public class ClientStorageRequest : Operation
    {
        public ClientStorageRequest()
        {
        }

        /// <summary>
        /// Keeps the caller's array; a null array is stored as null.
        /// </summary>
        public ClientStorageRequest(string[] keys)
        {
            Keys = keys;
        }

        [DataMember(Code = 0)]
        public string[] Keys { get; set; }
    }
}
