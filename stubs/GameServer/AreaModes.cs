// Stand-in for the game server's capture-the-flag and control-area rules.
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Events.Game;
using QuaneRel.InGame;
using SlimMath;
using GameEvent = QuaneRel.Events.Game.EventCode;
using FlagType = QuaneRel.Events.Game.FlagEvent.FlagEventType;

namespace GameServer
{
    public partial class Server
    {
        private void RegisterAreaModes()
        {
            _modeRules[GameModeCommon.Flag] = FlagRules;
            _modeRules[GameModeCommon.ControlArea] = ControlAreaRules;
        }

        /// <summary>
        /// Each team's flag stands at the map's flag point. An enemy coming within the flag's base radius of it takes it; brought into
        /// his own base it is delivered (a point for his team, the flag back at its point). A killed carrier drops it where he fell;
        /// its own team touching a dropped flag returns it.
        /// </summary>
        private void FlagRules(Match match)
        {
            var info = match.Map.PublicInfo;
            var at = info.Flags.ToDictionary(f => f.Team, f => f.Transform.Position);
            var carriers = new Dictionary<byte, Actor>();
            var dropped = new HashSet<byte>();
            var score = match.Scores = new int[3];
            Action<byte, FlagType, Actor, SlimVector3> flagEvent = (team, type, actor, position) =>
            {
                at[team] = position;
                Broadcast(match, null, (byte)GameEvent.Flag, new FlagEvent { ActorNr = actor.Nr, Team = team, Type = (byte)type, TransformData = new TransformData(position) });
            };
            match.Moved = actor =>
            {
                if (actor.DeadSince != null)
                    return;
                var home = info.TeamBases.First(b => b.Team == actor.Team);
                foreach (var flag in info.Flags)
                {
                    Actor carrier;
                    if (carriers.TryGetValue(flag.Team, out carrier))
                    {
                        if (carrier != actor || !Near(actor.Position, home.Position, home.RadiusSquared))
                            continue;
                        carriers.Remove(flag.Team);
                        score[actor.Team]++;
                        match.Winner = score[1] == score[2] ? (byte)0 : score[1] > score[2] ? (byte)1 : (byte)2;
                        flagEvent(flag.Team, FlagType.Delivered, actor, flag.Transform.Position);
                    }
                    else if (Near(actor.Position, at[flag.Team], info.TeamBases.First(b => b.Team == flag.Team).RadiusSquared))
                    {
                        if (actor.Team != flag.Team)
                        {
                            carriers[flag.Team] = actor;
                            dropped.Remove(flag.Team);
                            flagEvent(flag.Team, FlagType.PickedUp, actor, actor.Position);
                        }
                        else if (dropped.Remove(flag.Team))
                            flagEvent(flag.Team, FlagType.Returned, actor, flag.Transform.Position);
                    }
                }
            };
            match.Killed = (killer, victim) =>
            {
                foreach (var team in carriers.Where(c => c.Value == victim).Select(c => c.Key).ToArray())
                {
                    carriers.Remove(team);
                    dropped.Add(team);
                    flagEvent(team, FlagType.Dropped, victim, victim.Position);
                }
            };
        }

        /// <summary>
        /// The team alone in the map's control area takes it and holds it until the other team stands there alone; the holder's
        /// seconds run down, and the team whose seconds run out wins the match.
        /// </summary>
        private void ControlAreaRules(Match match)
        {
            var area = match.Map.PublicInfo.ControlAreaCenter;
            var left = new[] { 0, StaticData.ControlAreaSeconds * 1000, StaticData.ControlAreaSeconds * 1000 };
            var held = match.Scores = new int[3];
            byte holder = 0;
            var since = Now;
            match.Ticked = () =>
            {
                if (holder != 0)
                    left[holder] -= (int)(Now - since).TotalMilliseconds;
                since = Now;
                // the teams' scores: the seconds each held the area
                held[holder] = StaticData.ControlAreaSeconds - left[holder] / 1000;
                var teams = match.Actors.Where(a => a.DeadSince == null && Near(a.Position, area.Transform.Position, area.Range * area.Range)).Select(a => a.Team).Distinct().ToArray();
                if (teams.Length == 1 && teams[0] != holder)
                {
                    holder = teams[0];
                    Broadcast(match, null, (byte)GameEvent.ControlAreaTeamChanged, new ControlAreaTeamChangedEvent
                    {
                        ControlTeam = holder, SecondsForTeam1 = Math.Max(0, (left[1] + 999) / 1000), SecondsForTeam2 = Math.Max(0, (left[2] + 999) / 1000),
                    });
                }
                if (holder != 0 && left[holder] <= 0)
                {
                    match.Winner = holder;
                    EndMatch(match);
                }
            };
        }

        // on the ground: the height is left out
        private static bool Near(SlimVector3 a, SlimVector3 b, float radiusSquared)
        {
            return (a.X - b.X) * (a.X - b.X) + (a.Z - b.Z) * (a.Z - b.Z) <= radiusSquared;
        }
    }
}
