/*
 * Room property maps are keyed by boxed bytes, and these constants are GameParameter codes cast to
 * byte. Room.CacheProperties reads IsOpen the same way, so a constant here and the matching enum
 * cast find the same entry.
 */
using QuaneRel.Operations;

namespace QuaneRel.Client
{
    /// <summary>
    /// The keys of the game room's properties, boxed as bytes in the property maps.
    /// </summary>
    public static class GameRoomPropertyKeys
    {
        public const byte MatchTime = (byte)GameParameter.MatchTime;
        public const byte IsRoundsMode = (byte)GameParameter.RoundsMode;
        public const byte MatchingDecriminator = (byte)GameParameter.MatchingDescriminator;
        public const byte GameType = (byte)GameParameter.GameMode;
        public const byte MapName = (byte)GameParameter.MapName;
        public const byte TeamBases = (byte)GameParameter.TeamBases;
        /// <summary>
        /// This is the same byte as GameParameter.AllMatchedUsers; several constants here are named
        /// differently from their enum members.
        /// </summary>
        public const byte GuildBattleUsers = (byte)GameParameter.AllMatchedUsers;
        public const byte GameIsStartingNow = (byte)GameParameter.IsMatchingDone;
        public const byte Id = (byte)GameParameter.Name;
    }
}
