/*
 * Builds match-flow analytics messages and pushes each one through OnNext: the battle press,
 * matchmaking completion, match completion and a per-map result. Each message starts from
 * MessageTemplate and is filled with the current hero, the player tier and counts. The two
 * starting events share CreateStartingMessage, which picks the key for the count from the event
 * name.
 */
using System.Collections;
using Ninject;
using System.Collections.Generic;
using System.Linq;
using QuaneRel;
using QuaneRel.Events.Master;

namespace Analytics.Events
{
    public class MatchEventSender : AnalyticsEventSender, IMatchEvent
    {
        private const string CURRENT_HERO = "currentHero";

        private const string TEAMSIZE = "teamSize";

        private const string TOTAL_BOTS = "totalBots";

        private const string WAS_VICTORY = "wasVictory";

        public const string PRESS_BATTLE = "pressBattle";

        public const string MATCHMAKING_COMPLETE = "matchmakingComplete";

        public const string MATCH_COMPLETE = "matchComplete";

        public const string MAP_INFO = "mapInfo";

        public MatchEventSender(IKernel kernel) : base(kernel)
        {
        }

        public void PressBattle()
        {
            // Counts only lobby slots that hold a valid user, so the size is the number of real
            // players placed in the current lobby.
            var size =
                NetworkManager.Client.MasterService.LobbyService.CurrentLobby.Slots.Slots.Count(
                    p => p.PlacedUser.IsValid);
            var message = CreateStartingMessage(PRESS_BATTLE, size);
            OnNext(message);
        }

        public void MatchmakingComplete(IEnumerable<MatchingRoomPlayersEvent.Element> players)
        {
            // Here the count is of players whose User is not valid. CreateStartingMessage files it
            // under TOTAL_BOTS rather than TEAMSIZE.
            var size = players.Count(x => !x.User.IsValid);
            var message = CreateStartingMessage(MATCHMAKING_COMPLETE, size);
            OnNext(message);
        }

        private AnalyticsMessage CreateStartingMessage(string name, int size)
        {
            var message = MessageTemplate(name);
            message.ParamValue = HeroValue;
            // The key for the size depends on the event. MATCHMAKING_COMPLETE stores it as
            // TOTAL_BOTS and any other name stores it as TEAMSIZE, so PressBattle yields a tier
            // entry plus a teamSize entry.
            var isMatchmaking = name == MATCHMAKING_COMPLETE;
            message.VariableValue = new Hashtable {{PLAYER_TIER, PlayerTier}, {isMatchmaking ? TOTAL_BOTS : TEAMSIZE, size}};
            return message;
        }

        public void MatchComplete(MatchResults matchResult)
        {
            var message = MessageTemplate(MATCH_COMPLETE);
            // Every mode other than TeamFlag is labelled PTK.
            message.ParamName = matchResult.GameMode == QuaneRel.InGame.GameMode.TeamFlag ? "CTF" : "PTK";
            message.ParamValue = HeroValue;
            // wasVictory is 1 when the winning team equals the player's team and 0 otherwise.
            // Stats rows with UserId 0 are counted under TOTAL_BOTS.
            message.VariableValue = new Hashtable
            {
                {PLAYER_TIER, PlayerTier},
                {WAS_VICTORY, matchResult.WinnerTeam.Equals(matchResult.Team) ? 1 : 0},
                {TOTAL_BOTS, matchResult.Stats.Count(p => p.UserId == 0)}
            };
            OnNext(message);
        }

        public void MapInof(MatchResults matchResult)
        {
            var message = MessageTemplate(MAP_INFO);
            message.ParamName = matchResult.MapName;
            // The parameter is the string form of the player's team after a Team_ prefix; for
            // example, team 2 gives Team_2.
            message.ParamValue = $"Team_{matchResult.Team}";
            message.VariableValue = new Hashtable
            {
                {WAS_VICTORY, matchResult.WinnerTeam.Equals(matchResult.Team) ? 1 : 0},
                {TOTAL_BOTS, matchResult.Stats.Count(p => p.UserId == 0)}
            };
            OnNext(message);
        }
    }
}
