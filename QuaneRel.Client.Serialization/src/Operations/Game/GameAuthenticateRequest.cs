/*
 * Game-server authentication request pairing a user's database id with a long auth code, under
 * codes 1 and 2.
 */
namespace QuaneRel.Operations.Game
{
    public class GameAuthenticateRequest : Operation
    {
        public GameAuthenticateRequest()
        {
        }
		
		[DataMember(Code = 1)]
		public int UserDbId { get; set; }
        [DataMember(Code = 2)]
        public long AuthCode { get; set; }
    }
}
