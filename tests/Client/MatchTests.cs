/*
 * Drives a registered client through matchmaking and a full match on the shared server, pumped by
 * ServerFixture's Await and Until. Joined writes the Arena map's match length before asking for a
 * Deathmatch game, so each test's chosen length decides when its results arrive. The match test
 * then checks a kill, the coins the results grant, the pot bonus and the challenge reward, on both
 * the client's and the server's user records.
 */
using System.Linq;
using QuaneRel.Client;
using QuaneRel.InGame;
using Xunit;

namespace QuaneRel.Tests.Client
{
    public class MatchTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _f;

        public MatchTests(ServerFixture f)
        {
            _f = f;
        }

        /// <summary>
        /// Returns a new user already in a game whose matching is done. The match length goes into
        /// the server's static map data first, so it is in place before StartGame creates the game.
        /// </summary>
        private QuaneRelClient Joined(int matchTimeMs)
        {
            _f.Server.StaticData.Maps["Arena"].MatchTimeMax = matchTimeMs;
            var client = _f.Registered();
            Assert.True(ServerFixture.Await(client, client.MasterService.StartGame(new[] { GameMode.Deathmatch }, null, true)));
            ServerFixture.Until(client, () => client.State == ClientState.Joined && client.GameService.CurrentGame.IsMatchingDone);
            return client;
        }

        [Fact]
        public void C3_MatchmakingStartsCancelsAndJoinsTheGameServer()
        {
            var waiting = _f.Registered();
            Assert.True(ServerFixture.Await(waiting, waiting.MasterService.StartGame(new[] { GameMode.Team })));
            // The waiting user is alone in Team matchmaking, so the list holds exactly one entry,
            // and it is this user.
            ServerFixture.Until(waiting, () => waiting.MasterService.MatchmakingService.Players.Count == 1);
            Assert.Equal(waiting.User.Id, waiting.MasterService.MatchmakingService.Players[0].User.Id);
            Assert.True(ServerFixture.Await(waiting, waiting.MasterService.CancelStartGame()));
            Assert.False(waiting.MasterService.IsInMatching);
            waiting.Dispose();

            var client = Joined(60000);
            var game = client.GameService.CurrentGame;
            // The local player and one other, which the match test treats as the bot.
            Assert.Equal(2, game.PlayerCount);
            Assert.Equal("Arena", game.MapName);
            Assert.Equal(client.User.Id, game.LocalPlayer.Info.User.Id);
            client.GameService.LeaveGame();
            ServerFixture.Until(client, () => client.State == ClientState.Authenticated && client.Server == QuaneRelClient.ServerConnection.MasterServer);
        }

        [Fact]
        public void C15_InMatchActionsEventsAndTheMatchEnd()
        {
            // A 3000 ms match keeps the match end, and with it the results, inside Until's 5000 ms
            // limit once the kill is done.
            var client = Joined(3000);
            var game = client.GameService.CurrentGame;
            client.GameService.ConfirmGameStart(100);
            ServerFixture.Until(client, () => client.GameService.IsGameStarted && !game.LocalPlayer.IsDespawned);
            var me = game.LocalPlayer;
            var bot = game.Players.OfType<QuaneRelRoomActor>().Single(p => !p.IsLocal);
            Assert.Equal(3, ServerFixture.Await(client, me.GetInstantReviveGoldPrice()));

            me.FocusingTarget = bot;
            var killed = false;
            me.OnKilledSomeone += (s, e) => killed = e.Someone == bot;
            // Each pass attacks once and pumps one update. killed becomes true only when a kill
            // event names the bot.
            ServerFixture.Until(client, () =>
            {
                me.MeleeAttack(bot);
                return killed;
            });
            // its despawn may come in a later frame than the kill
            ServerFixture.Until(client, () => bot.IsDespawned);

            MatchResults results = null;
            // The handler is attached before the next pump, so results raised by a later Update
            // are caught.
            client.MasterService.OnMatchResultsReceived += r => results = r;
            ServerFixture.Until(client, () => results != null);
            Assert.True(results.IsMatchFinished);
            Assert.Equal(1, results.Stats.Single(s => s.UserId == client.User.Id).Kills);
            Assert.Equal(30, results.CoinsGained);
            // The account began with 500 coins and gained the results' 30. The server's record
            // must agree with the client's.
            Assert.Equal(500 + 30, client.User.DbEntity.Coins);
            Assert.Equal(client.User.DbEntity.Coins, _f.Server.GetUser(client.User.Id).Coins);
            // the pot took half the match's coins
            Assert.True(ServerFixture.Await(client, client.MasterService.CollectPotBonus()));
            // Half of the 30 match coins is 15, so 530 becomes 545 on both copies.
            Assert.Equal(530 + 15, client.User.DbEntity.Coins);
            Assert.Equal(client.User.DbEntity.Coins, _f.Server.GetUser(client.User.Id).Coins);
            Assert.True(ServerFixture.Await(client, client.MasterService.ChallengeService.CollectChallenge(client.User.Challenges.Single())));
            Assert.Empty(client.User.Challenges);
        }
    }
}
