/*
 * Request choosing one of the user's characters by its user-character id.
 */
namespace QuaneRel.Operations.Master
{
    public class SelectCharacterRequest : Operation
    {
        public SelectCharacterRequest()
        {
        }

        [DataMember(Code = 0)]
        public int UserCharacterId { get; set; }
    }
}
