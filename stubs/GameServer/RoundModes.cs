// Stand-in for the game server's king and nexus round rules: protect the king and castle defense rounds.
using System;
using System.Linq;
using QuaneRel;
using QuaneRel.Events.Game;
using QuaneRel.InGame;
using GameEvent = QuaneRel.Events.Game.EventCode;

namespace GameServer
{
    public partial class Server
    {
        private void RegisterRoundModes()
        {
            _modeRules[GameModeCommon.Ptk] = KingRounds;
            _modeRules[GameModeCommon.CastleDefense] = NexusRounds;
        }

        /// <summary>
        /// Protect the king: each round a king of one team (the teams take turns) must live through the round's time; killed, he
        /// gives the round to the other team. After a pause the next round respawns everyone; the match ends once a team has won most
        /// of the rounds, or after the last.
        /// </summary>
        private void KingRounds(Match match)
        {
            var wins = match.Scores = new int[3];
            var round = 0;
            Actor king = null;
            DateTime? since = null, pause = null;
            Action begin = () =>
            {
                round++;
                if (round > 1)
                    foreach (var actor in match.Actors)
                        Spawn(match, actor);
                king = match.Actors.First(a => a.Team == 2 - round % 2);
                since = Now;
                Broadcast(match, null, (byte)GameEvent.TeamPTKRoundState, new TeamPTKEvent
                {
                    RoundBegins = true, KingId = king.Nr, KingTeamId = king.Team, Timer = StaticData.ProtectTheKingRoundTimeout, RoundResults = RoundResults(match, 0, wins),
                });
            };
            Action<byte> end = winner =>
            {
                since = null;
                wins[winner]++;
                Broadcast(match, null, (byte)GameEvent.TeamPTKRoundState, new TeamPTKEvent { WinnerTeam = winner, RoundResults = RoundResults(match, winner, wins) });
                if (wins[winner] * 2 > StaticData.ProtectTheKingRounds || round >= StaticData.ProtectTheKingRounds)
                    TimeUp(match);
                else
                    pause = Now;
            };
            match.Started = begin;
            match.Killed = (killer, victim) =>
            {
                if (victim == king && since != null)
                    end((byte)(3 - king.Team));
            };
            match.Ticked = () =>
            {
                if (since != null && (Now - since.Value).TotalMilliseconds >= StaticData.ProtectTheKingRoundTimeout)
                    end(king.Team);
                else if (pause != null && (Now - pause.Value).TotalMilliseconds >= StaticData.ProtectTheKingEndPauseBetweenRounds)
                {
                    pause = null;
                    begin();
                }
            };
        }

        /// <summary>
        /// Castle defense: a nexus (an actor of the class "NexusStructure") per team. A nexus spawned starts a round; destroyed, it
        /// gives the round to the other team and respawns after the nexus respawn time; one that stands out the round's time wins
        /// it for its team and spawns anew. The match ends after its rounds.
        /// </summary>
        private void NexusRounds(Match match)
        {
            var nexusClass = StaticData.Classes.Values.First(c => c.Name == "NexusStructure").Id;
            AddActor(match, null, nexusClass);
            AddActor(match, null, nexusClass);
            var nexuses = match.Actors.Skip(match.Actors.Count - 2).ToList();
            // the match's start spawns both; the client takes the last spawned for the round's nexus
            var nexus = nexuses[1];
            var destroyed = match.Scores = new int[3];
            var rounds = 0;
            DateTime? since = null;
            Action<byte> end = winner =>
            {
                since = null;
                rounds++;
                Broadcast(match, null, (byte)GameEvent.CastleDefenseRoundEnd, new CastleDefenseRoundEndEvent
                {
                    WinnerTeam = winner, Timer = StaticData.CastleDefenseNexusRespawnTime, RoundResults = RoundResults(match, winner, destroyed),
                });
                if (rounds >= StaticData.CastleDefenseRounds)
                    TimeUp(match);
            };
            // the first round from the match's start (its spawns), the next from each respawn the ticks see
            match.Started = () => since = Now;
            match.Killed = (killer, victim) =>
            {
                if (since == null || !nexuses.Contains(victim))
                    return;
                // the revive of the ticks brings it back once the nexus respawn time is over
                victim.DeadSince = Now.AddMilliseconds(StaticData.CastleDefenseNexusRespawnTime - StaticData.GameBalance.Match.GetReviveWaitingTime(false));
                nexus = victim;
                destroyed[3 - victim.Team]++;
                end((byte)(3 - victim.Team));
            };
            match.Ticked = () =>
            {
                if (since != null && (Now - since.Value).TotalMilliseconds >= StaticData.CastleDefenseTimeout)
                {
                    end(nexus.Team);
                    Spawn(match, nexus);
                }
                if (since == null && nexus.DeadSince == null)
                    since = Now;
            };
        }

        private MatchResults RoundResults(Match match, byte winner, int[] scores)
        {
            return new MatchResults
            {
                MapName = match.Map.Name, GameMode = match.Mode, WinnerTeam = winner, Team1Score = scores[1], Team2Score = scores[2],
                TeamToOppositeNexusesDestroyed = scores.ToArray(), Stats = match.Actors.Select(a => a.Stats).ToArray(),
            };
        }

        // the match's time is up: the time check of the ticks ends it
        private void TimeUp(Match match)
        {
            match.StartedAt = Now.AddMilliseconds(-match.Map.MatchTimeMax);
        }
    }
}
