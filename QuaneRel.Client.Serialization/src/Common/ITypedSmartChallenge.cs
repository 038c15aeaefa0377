/*
 * Same pattern for smart challenges, with settings exposed as a covariant
 * SmartChallengeSettingsBase subtype.
 */
using QuaneRel.Db.Model.SmartChallengeSettings;

namespace QuaneRel.Common
{
    public interface ITypedSmartChallenge<out T>: ISmartChallenge
        where T:SmartChallengeSettingsBase
    {
        T SharedSettingsCasted { get;}
    }
}
