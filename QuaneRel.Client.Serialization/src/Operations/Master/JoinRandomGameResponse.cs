/*
 * Returns where to connect for the joined game, a node id and a long auth code.
 */
using QuaneRel.Common.Shared;

namespace QuaneRel.Operations.Master
{
	public class JoinRandomGameResponse
	{
        /// <summary>
        /// Codes 230, 219 and 1 are far apart; the wire key is Code, not the order in the class.
        /// </summary>
        [DataMember(Code = 230)]
        public string Address { get; set; }

        [DataMember(Code = 219)]
        public byte NodeId { get; set; }

        [DataMember(Code = 1)]
        public long AuthCode { get; set; }
	}
}
