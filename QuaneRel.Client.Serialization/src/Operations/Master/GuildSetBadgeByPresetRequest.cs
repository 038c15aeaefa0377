
/*
 * Sets the guild badge from a preset id.
 */
namespace QuaneRel.Operations.Master
{
    public class GuildSetBadgeByPresetRequest : Operation
    {
        public GuildSetBadgeByPresetRequest()
        {

        }

        [DataMember(Code = 0)]
        public int PresetId { get; set; }
    }
}
