/*
 * Turns a server league number into a display name made of a super league enum member and a Roman
 * stage numeral. Users and guilds share the formula and differ only in the total used to scale the
 * league number. The stage numbering assumes each super league spans
 * LocalizationStagesPerSuperLeagueCount leagues, which matches the defaults of 25 leagues over 5
 * super leagues.
 */
using System;
using AqlaSerializer;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.InGame;

namespace QuaneRel.Common.Leagues
{
    [Serializable]
    [SerializableType(ModelId = AModelId.Common)]
    public class LeaguesLocalization
    {
        #region Единый принцип локализации для всех лиг-квестов

        public int LocalizationSuperLeaguesCount { get; set; } = 5;

        public int LocalizationStagesPerSuperLeagueCount { get; set; } = 5;

        public int Leagues { get; set; } = 25;

        public int GuildLeagues { get; set; } = 25;

        // "бронза 1", "бронза 2", ... "золото 3" , "золото 4"
        // Для гильдлиг Гильдия серебра 1, Гильдия серебра 2 и тд.
        private static readonly string[] Romans = {
                                                      "", "I", "II", "III", "IV", "V", "VI", "VII", "VIII", "IX"
                                                  };

        public int GetLocalizedUserSuperLeagueNumber(int serverLeague)
        {
            return GetLocalizedSuperLeagueNumber(serverLeague, Leagues);
        }

        public int GetLocalizedGuildSuperLeagueNumber(int serverLeague)
        {
            return GetLocalizedSuperLeagueNumber(serverLeague, GuildLeagues);
        }

        /// <summary>
        /// Вычисляет нумерацию супер лиги
        /// </summary>
        private int GetLocalizedSuperLeagueNumber(int serverLeague, int divisionsTotal)
        {
            // Scales the league into 1 to LocalizationSuperLeaguesCount and rounds up: league 7 of
            // 25 gives ceil(1.4) = 2, and league 5 gives 1.
            return (int)Math.Ceiling(LocalizationSuperLeaguesCount * (float)serverLeague / divisionsTotal);
        }

        /// <summary>
        /// Вычисляет нумерацию подлиги в рамках одной супер лиги
        /// </summary>
        public int GetStageDivision(int serverLeague, int localizedLeagueNumber)
        {
            // For example, league 7 in super league 2 gives stage 7 - 5 = 2.
            return serverLeague - (localizedLeagueNumber - 1) * LocalizationStagesPerSuperLeagueCount;
        }

        public string GetUserLeagueName(int serverLeague)
        {
            var localizedLeagueNumber = GetLocalizedUserSuperLeagueNumber(serverLeague);
            return MakeName<UserSuperLeague>(serverLeague, localizedLeagueNumber);
        }

        public string GetGuildLeagueName(int serverLeague)
        {
            var localizedLeagueNumber = GetLocalizedGuildSuperLeagueNumber(serverLeague);
            return MakeName<GuildSuperLeague>(serverLeague, localizedLeagueNumber);
        }

        private string MakeName<T>(int serverLeague, int superNumber)
        {
            // A number with no matching enum member prints as the number itself.
            var superName = ((T) Enum.ToObject(typeof (T), superNumber)).ToString();
            // Romans has ten entries, so a stage above 9 throws IndexOutOfRangeException.
            var stageDivision = Romans[GetStageDivision(serverLeague, superNumber)];
            return string.Format("{0} {1}", superName, stageDivision);
        }
        #endregion
    }
}
