/*
 * A plain data holder that the serializer fills under model id 3; only MyStats computes anything,
 * picking the user's own row out of Stats.
 */
using System.Linq;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.Entities;
using QuaneRel.InGame;

namespace QuaneRel
{
    /// <summary>
    /// The results of a match or round for one user, as the server sends them.
    /// </summary>
    [System.Serializable]
    [AqlaSerializer.SerializableTypeAttribute(ModelId = (AModelId)3)]
    public class MatchResults
    {
        /// <summary>
        /// MyStats matches Stats entries against this id.
        /// </summary>
        public int UserId { get; set; }
        public string MapName { get; set; }
        public GameMode GameMode { get; set; }
        public bool IsMatchFinished { get; set; }
        public byte Team { get; set; }
        public byte WinnerTeam { get; set; }
        public int Team1Score { get; set; }
        public int Team2Score { get; set; }
        public StatsEntry[] Stats { get; set; }
        public StatsEntry[] KingKillersPtk { get; set; }
        public int[] TeamToOppositeNexusesDestroyed { get; set; }
        public int CoinsGained { get; set; }
        public int GoldGained { get; set; }
        public int GoldUsed { get; set; }
        public int PotionsGained { get; set; }
        public MatchRewardValue Reward { get; set; }
        public MatchRewardValue LeagueReward { get; set; }
        public UserChest UserChest { get; set; }
        public CharacterStatisticsCumulative[] StatisticsCumulativeUpdated { get; set; }
        public int UserXPBeforeMatch { get; set; }
        public int CharacterXPBeforeMatch { get; set; }
        public int PreviousMaxUserXPForMatch { get; set; }

        /// <summary>
        /// The entry of UserId in Stats, or null when it has none.
        /// </summary>
        public StatsEntry MyStats
        {
            // Example: UserId 42 with Stats rows for users 7 and 42 gives the row for 42. With no
            // row for 42 the result is null, and if two rows match, the first wins. A null Stats
            // array also gives null instead of throwing.
            get { return Stats == null ? null : Stats.FirstOrDefault(s => s.UserId == UserId); }
        }
    }
}
