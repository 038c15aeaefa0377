using System;
using System.Linq;
using GameServer;
using Ninject;
using QuaneRel.Client;
using QuaneRel.InGame;
using QuaneRel.Tests.Client;
using UnityClient.GameMatch;
using UnityClient.Management;
using UnityEngine;
using Xunit;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// The round modes, protect the king and nexus, played from the menu.
    /// </summary>
    public class RoundModeTests : IClassFixture<MatchServer>
    {
        private readonly MatchServer _f;

        public RoundModeTests(MatchServer f)
        {
            _f = f;
            _f.Server.StaticData.Maps["Arena"].MatchTimeMax = 60000;
        }

        [Fact]
        public void G13_KingKilledWinsTheRoundAKingThatEscapesWinsTheMatch()
        {
            _f.Server.StaticData.ProtectTheKingRoundTimeout = 60000;
            using (var device = new Device())
                device.Start(typeof(RoundModeStarts), nameof(RoundModeStarts.KillTheKing), _f.Server.MasterAddress, device.DataPath,
                    (Action)(() => _f.Server.StaticData.ProtectTheKingRoundTimeout = 1000));
        }

        [Fact]
        public void G13_NexusDestroyedWinsTheRoundItsRespawnStartsTheNext()
        {
            using (var device = new Device())
                device.Start(typeof(RoundModeStarts), nameof(RoundModeStarts.DestroyTheNexus), _f.Server.MasterAddress, device.DataPath,
                    (Action)(() => _f.Server.StaticData.Maps["Arena"].MatchTimeMax = 0));
        }
    }

    /// <summary>
    /// Starts of the game for the round mode tests, each in a load context of its own (Device.Start).
    /// </summary>
    public static class RoundModeStarts
    {
        // the enemy king (the bot) struck down wins round 1; in round 2 the player is the king and outlives the (shortened) round,
        // which wins the match
        public static void KillTheKing(string master, string dataPath, Action shortRounds)
        {
            ModeStarts.Battle(master, dataPath, GameMode.TeamPtk);
            var client = NetworkManager.Instance.Client;
            var kernel = MenuViewModel.Instance.Kernel;
            var match = kernel.Get<MatchContext>();
            var game = client.GameService.CurrentGame;
            Assert.True(EngineHost.RunUntil(() => game.LastPtkRoundEvent != null, 10));
            var king = game.Players.OfType<QuaneRelRoomActor>().Single(a => a.ID == game.LastPtkRoundEvent.KingId);
            Assert.NotEqual(((QuaneRelRoomActor)game.LocalPlayer).TeamId, king.TeamId);
            Assert.True(kernel.Get<MatchManager>().RemoteMediators[king.ID].Hero.King.Value);
            Strike(king);
            Assert.True(EngineHost.RunUntil(() => match.MatchOrRoundComplete.Visible, 5));
            Assert.Equal(1, match.Hud.FriendlyTeamScore);
            Assert.Equal("THE ENEMY KING WAS KILLED", match.MatchOrRoundComplete.Caption);
            var local = kernel.Get<MatchManager>().LocalMediator.Hero;
            Assert.True(EngineHost.RunUntil(() => local.King.Value, 10));
            shortRounds();
            Assert.True(EngineHost.RunUntil(() => match.Hud.FriendlyTeamScore == 2, 10));
            Assert.Equal("YOUR KING ESCAPED!", match.MatchOrRoundComplete.Caption);
            Assert.True(EngineHost.RunUntil(() => match.MatchResults.Visible, 10));
            EngineHost.Quit();
        }

        // the enemy nexus struck down: its round is the player's team's, then its respawn starts the next round; the time up, the
        // results give the player's team the match on its nexuses destroyed
        public static void DestroyTheNexus(string master, string dataPath, Action timeUp)
        {
            var nexuses = ModeStarts.Battle(master, dataPath, GameMode.CastleDefense).DestroyNexusHandler;
            var client = NetworkManager.Instance.Client;
            Assert.True(EngineHost.RunUntil(() => nexuses.TimerVisible, 10));
            var game = client.GameService.CurrentGame;
            Strike(game.Players.OfType<QuaneRelRoomActor>().Single(a => a.TeamId != ((QuaneRelRoomActor)game.LocalPlayer).TeamId &&
                client.StaticData.Classes[a.Info.Character.ClassId].Name == "NexusStructure"));
            Assert.True(EngineHost.RunUntil(() => !nexuses.TimerVisible, 5));
            Assert.True(nexuses.YouWin && nexuses.WinnerTeamVisible);
            Assert.Equal(new[] { 0, 1 }, new[] { nexuses.FirstTeamScore, nexuses.SecondTeamScore });
            Assert.True(EngineHost.RunUntil(() => nexuses.TimerVisible, 10));
            timeUp();
            var results = MenuViewModel.Instance.Kernel.Get<MatchContext>().MatchResults;
            Assert.True(EngineHost.RunUntil(() => results.Visible, 10));
            Assert.Equal(new[] { 1, 0 }, new[] { results.FriendlyTeamScore, results.OpponentTeamScore });
            Assert.Equal("VICTORY", results.Caption);
            EngineHost.Quit();
        }

        // tapped as a player does, every frame, until the actor dies
        internal static void Strike(QuaneRelRoomActor target)
        {
            var hud = MenuViewModel.Instance.Kernel.Get<MatchContext>().Hud;
            var aim = MenuViewModel.Instance.Kernel.Get<MatchManager>().LocalMediator.AimManager;
            Assert.True(EngineHost.RunUntil(() => aim.CurrentTargets.Count > 0, 10));
            Assert.True(EngineHost.RunUntil(() => { hud.Attack(); return target.IsDestroyed; }, 30));
        }
    }
}
