/*
 * Adds the shared settings typed as a ChallengeSettingsBase subtype; covariant in T.
 */
using QuaneRel.Db.Model.ChallengeSettings;

namespace QuaneRel.Common
{
    public interface ITypedChallenge<out T>: IChallenge
        where T:ChallengeSettingsBase
    {
        T SharedSettingsCasted { get;}
    }
}
