/*
 * Extension methods that classify GameMode values. One maps a mode to a broader GameModeCommon
 * group, and the others test membership in the team, tutorial, debug or guild sets. Each method is
 * a fixed switch or comparison chain, so a new GameMode value belongs to no set until it is added
 * here.
 */
using QuaneRel.Db.Model;

namespace QuaneRel.InGame
{
    public static class GameModeExtensions
    {
        /// <summary>
        /// Standard modes and their variants collapse into one group; for example, TeamFlagPve and
        /// GuildTeamFlag both give Flag. Tutorial3 also gives Flag, and any mode not listed, such
        /// as Tutorial, gives Other.
        /// </summary>
        public static GameModeCommon ToCommon(this GameMode mode)
        {
            switch (mode)
            {
                case GameMode.Deathmatch:
                case GameMode.DeathmatchFacebook:
                    return GameModeCommon.Deathmatch;
                case GameMode.Team:
                case GameMode.TeamPve:
                    return GameModeCommon.SimpleTeam;
                case GameMode.TeamControlArea:
                case GameMode.TeamControlAreaPve:
                    return GameModeCommon.ControlArea;
                case GameMode.TeamFlag:
				case GameMode.GuildTeamFlag:
                case GameMode.TeamFlagPve:
                case GameMode.Tutorial3:
                    return GameModeCommon.Flag;
                case GameMode.TeamPtk:
                case GameMode.TeamPtkPve:
                    return GameModeCommon.Ptk;
                case GameMode.CastleDefense:
                    return GameModeCommon.CastleDefense;
            }
            return GameModeCommon.Other;
        }

        /// <summary>
        /// Includes Tutorial3 and CastleDefense but none of the deathmatch, debug or other tutorial
        /// modes.
        /// </summary>
        public static bool IsTeam(this GameMode mode)
        {
            return mode == GameMode.Team || mode == GameMode.TeamFlag || mode == GameMode.GuildTeamFlag || mode == GameMode.TeamFlagPve || mode == GameMode.TeamPve || mode == GameMode.CastleDefense || mode == GameMode.TeamControlArea || mode == GameMode.TeamControlAreaPve || mode == GameMode.TeamPtk || mode == GameMode.TeamPtkPve || mode == GameMode.Tutorial3;
        }

        /// <summary>
        /// Gives the same result as IsTeam for every mode.
        /// </summary>
        public static bool IsTwoTeam(this GameMode mode)
        {
            return IsTeam(mode);
        }

        /// <summary>
        /// Tutorial3 counts as both a tutorial and a team mode.
        /// </summary>
        public static bool isTutorial(this GameMode mode)
        {
            return (mode == GameMode.Tutorial || mode == GameMode.Tutorial2 || mode == GameMode.Tutorial3);
        }

        public static bool IsDebug(this GameMode mode)
        {
            return mode == GameMode.Debug1Player || mode == GameMode.Debug2Players || mode == GameMode.Debug3Players || mode == GameMode.DebugForceHalfBots;
        }

        public static bool IsGuild(this GameMode mode)
        {
            return mode == GameMode.GuildTeamFlag;
        }
    }
}
