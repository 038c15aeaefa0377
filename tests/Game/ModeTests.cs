using System;
using System.Collections.Generic;
using System.Linq;
using GameServer;
using Ninject;
using QuaneRel.Chests;
using QuaneRel.Client;
using QuaneRel.InGame;
using QuaneRel.Tests.Client;
using UI.Match.Hud;
using UnityClient.GameMatch;
using UnityClient.GameMatch.FlagSystem;
using UnityClient.Heroes.Models;
using UnityClient.Management;
using UnityEngine;
using Xunit;
using Object = UnityEngine.Object;

namespace QuaneRel.Tests.Game
{
    /// <summary>
    /// The modes the server gives the battle button's battles in turn, played as the player goes.
    /// </summary>
    public class ModeTests : IClassFixture<MatchServer>
    {
        private readonly MatchServer _f;

        public ModeTests(MatchServer f)
        {
            _f = f;
            // a control area is held for 3 seconds
            _f.Server.StaticData.ControlAreaSeconds = 3;
            _f.Server.StaticData.Maps["Arena"].MatchTimeMax = 60000;
        }

        [Fact]
        public void G13_ATeamBattleWonOnKillsSaysVictory()
        {
            using (var device = new Device())
                device.Start(typeof(ModeStarts), nameof(ModeStarts.TeamBattle), _f.Server.MasterAddress, device.DataPath,
                    (Action)(() => _f.Server.StaticData.Maps["Arena"].MatchTimeMax = 0));
        }

        [Fact]
        public void G13_CaptureTheFlagTheEnemyFlagTakenToTheBaseScores()
        {
            using (var device = new Device())
                device.Start(typeof(ModeStarts), nameof(ModeStarts.CaptureTheFlag), _f.Server.MasterAddress, device.DataPath);
        }

        [Fact]
        public void G13_ControlAreaTheTeamHoldingTheAreaToTheEndWins()
        {
            using (var device = new Device())
                device.Start(typeof(ModeStarts), nameof(ModeStarts.ControlArea), _f.Server.MasterAddress, device.DataPath);
        }
    }

    /// <summary>
    /// Starts of the game for the mode tests, each in a load context of its own (Device.Start). The map's data puts the player's
    /// base and flag at the spawn, the enemy's ten ahead and the control area six ahead.
    /// </summary>
    public static class ModeStarts
    {
        // an enemy struck down and the time up: the team ahead on kills wins, and the menu's victory popup says so
        public static void TeamBattle(string master, string dataPath, Action timeUp)
        {
            Battle(master, dataPath, GameMode.Team);
            var game = NetworkManager.Instance.Client.GameService.CurrentGame;
            RoundModeStarts.Strike(game.Players.OfType<QuaneRelRoomActor>().First(a => a.TeamId != ((QuaneRelRoomActor)game.LocalPlayer).TeamId));
            timeUp();
            var kernel = MenuViewModel.Instance.Kernel;
            var results = kernel.Get<MatchContext>().MatchResults;
            Assert.True(EngineHost.RunUntil(() => results.Visible, 10));
            results.Next();
            var victory = kernel.Get<VictoryChestPopup>();
            Assert.True(EngineHost.RunUntil(() => victory.Visible, 30));
            Assert.Equal((int)VictoryChestPopup.MatchResultType.Victory, victory.MatchRewardType);
            EngineHost.Quit();
        }

        // forward onto the enemy's flag, which the hero then carries, and backward into the own base: a point for the team
        public static void CaptureTheFlag(string master, string dataPath)
        {
            var hud = Battle(master, dataPath, GameMode.TeamFlag);
            var hero = MenuViewModel.Instance.Kernel.Get<MatchManager>().LocalMediator.Hero;
            var flag = Object.FindObjectsOfType<Flag>().Single(f => f.Team != hero.TeamId);
            var shownAt = new List<int>();
            hud.CTFPopup.CaptionProperty.OnChange += () => shownAt.Add(Time.frameCount);
            // stopped at the flag, as the server only sees where the hero is reported
            Stick(1f);
            Assert.True(EngineHost.RunUntil(() => hero.Position.z >= 9f, 10));
            Stick(0f);
            Assert.True(EngineHost.RunUntil(() => hero.FlagHandler.HeroCarryFlag, 10));
            Assert.Equal(hero.Transform.ToUnityTransform(), flag.transform.parent);
            Assert.Equal("ENEMY FLAG HAS BEEN TAKEN", hud.CTFPopup.Caption);
            Stick(-1f);
            Assert.True(EngineHost.RunUntil(() => hero.Position.z <= 1f, 10));
            Stick(0f);
            Assert.True(EngineHost.RunUntil(() => hud.FriendlyTeamScore == 1, 10));
            Assert.Equal(0, hud.OpponentTeamScore);
            // the capture's popup waits until the flag taken's has had its 60 frames, the one it came in counted
            Assert.True(EngineHost.RunUntil(() => hud.CTFPopup.Caption == "ENEMY FLAG HAS BEEN CAPTURED!", 5));
            Assert.True(shownAt[shownAt.Count - 1] - shownAt[shownAt.Count - 2] >= 59);
            Assert.False(hero.FlagHandler.HeroCarryFlag);
            Assert.Equal(10f, flag.Position.z);
            EngineHost.Quit();
        }

        // into the area and standing there: the HUD's control area is the team's and its seconds run down; at zero the match ends with the team the winner
        public static void ControlArea(string master, string dataPath)
        {
            var hud = Battle(master, dataPath, GameMode.TeamControlArea);
            var kernel = MenuViewModel.Instance.Kernel;
            var hero = kernel.Get<MatchManager>().LocalMediator.Hero;
            var area = NetworkManager.Instance.Client.GameService.CurrentGame.ControlAreaService;
            Stick(1f);
            // stopped well inside the area (4 to 8 ahead)
            Assert.True(EngineHost.RunUntil(() => hero.Position.z >= 5f, 10));
            Stick(0f);
            Assert.True(EngineHost.RunUntil(() => area.ControlTeam == hero.TeamId, 10));
            Assert.Contains(hero.TeamId == 1 ? "BLUE" : "RED", hud.ControlAreaHandler.TeamStr);
            Assert.True(EngineHost.RunUntil(() => (hero.TeamId == 1 ? area.SecondsForTeam1 : area.SecondsForTeam2) < 3, 3));
            // the HUD's countdown of the holding team runs
            Assert.True(EngineHost.RunUntil(() => (hero.TeamId == 1 ? hud.ControlAreaHandler.TimeForTeam1 : hud.ControlAreaHandler.TimeForTeam2) != "60 sec", 3));
            Assert.Equal(3, hero.TeamId == 1 ? area.SecondsForTeam2 : area.SecondsForTeam1);
            var results = kernel.Get<MatchContext>().MatchResults;
            Assert.True(EngineHost.RunUntil(() => results.Visible, 10));
            Assert.Equal(hero.TeamId, MainEntryPoint.Instance.LastMatchResults.WinnerTeam);
            EngineHost.Quit();
        }

        // the thumb stick held forward (1), backward (-1) or let go (0)
        private static void Stick(float y)
        {
            var thumb = MainEntryPoint.Instance.Joystick;
            thumb.OnPress(y != 0f, thumb.transform.parent.position + Vector3.up * (y * thumb.radius));
        }

        // from the menu, battles from the battle button until one is of the mode (the server gives the modes in turn), each other left
        // from the pause menu
        public static HudContext Battle(string master, string dataPath, GameMode mode)
        {
            Starts.InMenu(master, dataPath);
            var kernel = MenuViewModel.Instance.Kernel;
            var state = kernel.Get<IApplicationStateConteroller>();
            for (var battles = 1; ; battles++)
            {
                kernel.Get<MenuContext>().Lobby.Battle();
                Assert.True(EngineHost.RunUntil(() => state.Value == ApplicationState.Match, 30));
                var hud = kernel.Get<MatchContext>().Hud;
                if (NetworkManager.Instance.Client.GameService.CurrentGame.GameType == mode)
                    return hud;
                Assert.True(battles < 6);
                hud.Pause();
                hud.PauseHandler.Quit();
                Assert.True(EngineHost.RunUntil(() => state.Value == ApplicationState.Menu, 30));
            }
        }
    }
}
