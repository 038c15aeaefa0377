/*
 * Returns stored client data as pairs of string keys and raw byte values.
 */
using System.Collections.Generic;

namespace QuaneRel.Operations.Master
{
    public class GetClientStorageResponse
    {
        [DataMember(Code = 0)]
        public Dictionary<string, byte[]> Pairs { get; set; }

        /// <summary>
        /// Keeps the caller's dictionary; it is not copied.
        /// </summary>
        public GetClientStorageResponse(Dictionary<string, byte[]> pairs)
        {
            Pairs = pairs;
        }

        public GetClientStorageResponse()
        {
            
        }
    }
}
