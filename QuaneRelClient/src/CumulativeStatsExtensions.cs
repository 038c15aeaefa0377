/*
 * Merges updated per-character cumulative statistics from a match result into the user's cached
 * characters, and turns one character's statistic records into one object per game mode.
 * LoadCumulativeStats walks the updated records, finds each record's character on the user, and
 * then either overwrites the cached record with the same Id or appends a new one.
 * FormatCumulativeStats groups records by game mode and uses a counter-type-id-to-name map to
 * write each value into the CumulativeStats property of that name. It does this through a
 * reflection indexer. The two methods share no state and may be called in any order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Iesi.Collections.Generic;
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;


namespace QuaneRel.Client
{
	public static class CumulativeStatsExtensions
	{

        /// <summary>
        /// Holds one character's counters for one game mode; a counter can only be filled if its
        /// counter type name equals one of these property names exactly.
        /// </summary>
        public class CumulativeStats
        {
            public int CharacterId{ get; set;}
            public GameMode GameMode{ get; set;}

            public float GameModeBattles { get; set;}
            public float OneShotKills { get; set;}
            public float TotalLifeTimeS { get; set;}
            public float Kills { get; set;}
            public float DoubleKillTimed { get; set;}
            public float TripleKillTimed { get; set;}
            public float FirstBloods { get; set;}
            public float UserXP { get; set;}
            public float Deaths { get; set;}
            public float Assists { get; set;}
            public float Revenge { get; set;}
            public float Domination { get; set;}
            public float Nemesis { get; set;}
            public float HighestKillStreak { get; set;}
            public float DamageTotal { get; set;}
            public float HealTotal { get; set;}
            public float FlagsPicked { get; set;}
            public float FlagsGrabbed { get; set;}
            public float FlagsDefended { get; set;}
            public float FlagsAssaulted { get; set;}
            public float FlagsDelivered { get; set;}
            public float FlagsReturned { get; set;}
            public float FlagCarriedDistance { get; set;}
            public float KingsKilled { get; set;}
            public float BattlesAsKing { get; set;}
            public float SecludedPoints { get; set;}
            public float BodyguardPlaytime { get; set;}
            public float EscapedPoints { get; set;}
            public float Revolutionary { get; set;}

            /// <summary>
            /// Looks up a public property by exact, case-sensitive name; an unknown name reads as
            /// null and a write to it is silently ignored, while CharacterId and GameMode are
            /// reachable through it too.
            /// </summary>
            public object this[string propertyName]
            {
                get { return this.GetType().GetProperty(propertyName)?.GetValue(this, null); }
                set { this.GetType().GetProperty(propertyName)?.SetValue(this, value, null); }
            }

            /// <summary>
            /// Produces a header line followed by one line per counter, name and value separated by
            /// a tab, each value in fixed-point with two decimals.
            /// </summary>
            public override string ToString()
            {
                return $@" CharId {CharacterId}, GameMode {GameMode}:
    GameModeBattles	{GameModeBattles.ToString("f02")}
    OneShotKills	{OneShotKills.ToString("f02")}
    TotalLifeTimeS	{TotalLifeTimeS.ToString("f02")}
    Kills	{Kills.ToString("f02")}
    DoubleKillTimed	{DoubleKillTimed.ToString("f02")}
    TripleKillTimed	{TripleKillTimed.ToString("f02")}
    FirstBloods	{FirstBloods.ToString("f02")}
    UserXP	{UserXP.ToString("f02")}
    Deaths	{Deaths.ToString("f02")}
    Assists	{Assists.ToString("f02")}
    Revenge	{Revenge.ToString("f02")}
    Domination	{Domination.ToString("f02")}
    Nemesis	{Nemesis.ToString("f02")}
    HighestKillStreak	{HighestKillStreak.ToString("f02")}
    DamageTotal	{DamageTotal.ToString("f02")}
    HealTotal	{HealTotal.ToString("f02")}
    FlagsPicked	{FlagsPicked.ToString("f02")}
    FlagsGrabbed	{FlagsGrabbed.ToString("f02")}
    FlagsDefended	{FlagsDefended.ToString("f02")}
    FlagsAssaulted	{FlagsAssaulted.ToString("f02")}
    FlagsDelivered	{FlagsDelivered.ToString("f02")}
    FlagsReturned	{FlagsReturned.ToString("f02")}
    FlagCarriedDistance	{FlagCarriedDistance.ToString("f02")}
    KingsKilled	{KingsKilled.ToString("f02")}
    BattlesAsKing	{BattlesAsKing.ToString("f02")}
    SecludedPoints	{SecludedPoints.ToString("f02")}
    BodyguardPlaytime	{BodyguardPlaytime.ToString("f02")}
    EscapedPoints	{EscapedPoints.ToString("f02")}
    Revolutionary	{Revolutionary.ToString("f02")}";
            }
        }

        /// <summary>
        /// A tutorial match returns before any argument check, so a null user is accepted there; an
        /// unfinished match with no updated statistics also returns quietly, while a finished one
        /// throws.
        /// </summary>
        public static void LoadCumulativeStats(this MatchResults mResults,User user)
        {
            if (mResults.GameMode.isTutorial())
            {
                return;
            }

            if (user == null) throw new ArgumentNullException(nameof(user));
		    if (mResults.StatisticsCumulativeUpdated == null)
            {
                if (!mResults.IsMatchFinished)
                    return;
                throw new ArgumentNullException(nameof(mResults.StatisticsCumulativeUpdated));
            }
		    // An empty array is rejected; the exception message is only the property name.
		    if (mResults.StatisticsCumulativeUpdated.Length == 0) throw new ArgumentException(nameof(mResults.StatisticsCumulativeUpdated));

            // Kept across iterations so the user's characters are searched again only when the
            // character id changes from the previous record; First throws if the user has no
            // character with that id.
            Character character = null;
            foreach (var st in mResults.StatisticsCumulativeUpdated)
		    {
		        var characterId = st.CharacterId.Value;
		        if (character == null || character.Id != characterId)
		        {
					character = user.Characters.First(c => c.Id == characterId);
                }
		        // Records are matched by Id alone, and an existing record takes the incoming Value
		        // as-is instead of adding to it, so a cached 10 updated with 14 becomes 14.
		        var cachedStat = character.StatisticsCumulative.FirstOrDefault(s => s.Id == st.Id);
		        if (cachedStat == null)
		        {
		            cachedStat = new CharacterStatisticsCumulative()
		            {
		                CharacterId = characterId,
		                GameMode = st.GameMode,
		                CounterTypeId = st.CounterTypeId,
		                Value = st.Value
		            };
		            character.StatisticsCumulative.Add(cachedStat);
		        }
		        else
		        {
		            cachedStat.Value = st.Value;
		        }
		    }
		}

        /// <summary>
        /// Returns an empty dictionary for null or empty input; otherwise every entry is tagged
        /// with the first record's character id, whatever the other records hold.
        /// </summary>
        public static Dictionary<GameMode, CumulativeStats> FormatCumulativeStats(this Iesi.Collections.Generic.ISet<CharacterStatisticsCumulative> stats, IDictionary<int, string> statisticsCounterTypes)
        {
            var formattedStats = new Dictionary<GameMode, CumulativeStats>();
            if (stats == null || stats.Count == 0)
            {
                return formattedStats;
            }
            var characterID = stats.First().CharacterId.Value;
            GameMode gameMode = GameMode.Deathmatch;
            foreach (var gm in stats.Select(s => s.GameMode).Distinct())
            {
                gameMode = gm;
                CumulativeStats stat;
                if (!formattedStats.ContainsKey(gameMode))
                {
                    stat = new CumulativeStats(){GameMode = gameMode, CharacterId = characterID};
                    formattedStats.Add(gameMode, stat);
                }
                else
                {
                    stat = formattedStats[gameMode];
                }

                // A counter type id missing from the map throws KeyNotFoundException. A name with
                // no matching property reads as null and is skipped. For example, id 5 mapped to
                // "Kills" with Value 12 sets stat.Kills to 12.
                foreach (var s in stats.Where(s => s.GameMode == gameMode))
                {
                    if(stat[statisticsCounterTypes[s.CounterTypeId]] != null)
                        stat[statisticsCounterTypes[s.CounterTypeId]] = s.Value;
                }

            }
            return formattedStats;
        }
	}
}
