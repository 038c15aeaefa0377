/*
 * Byte-backed enum of actor kinds, numbered from zero in declaration order.
 */
namespace QuaneRel.Common
{
    public enum ActorType :byte
    {
        User,
        Bot,
        BotSubstitution,
        Nexus,
    }
}
