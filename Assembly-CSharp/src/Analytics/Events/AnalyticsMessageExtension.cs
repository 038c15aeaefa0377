/*
 * Adds hero details to a message, using the same M or R prefix and class name format as HeroValue
 * in AnalyticsEventSender.
 */
using QuaneRel.Db.Model.Entities;

namespace Analytics.Events
{
    public static class AnalyticsMessageExtension
    {
        public static AnalyticsMessage AddHero(this AnalyticsMessage message, Character character)
        {
            // The message is a struct passed by value, so callers must use the returned copy.
            message.ParamValue = string.Format("{0}_{1}", character.PublicInfo.Class.Melee ? "M" : "R",
                    character.PublicInfo.Class.Name);
            return message;
        }
    }
}
