/*
 * Checks how a client gets onto a test server: registering, logging in again by token and by
 * device key, restoring an account through Facebook, Google Play and Game Center sign-ins, finding
 * the nearest game server, and being refused for a wrong client version or a ban. Most tests take
 * fresh clients from the shared ServerFixture, while the last two start their own server with
 * command-line options and dispose it with using. Pending operations are awaited with
 * ServerFixture.Await and conditions with ServerFixture.Until, each given the client the answers
 * arrive on.
 */
using System;
using System.Linq;
using QuaneRel.Client;
using QuaneRel.Common;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Operations.Master;
using Xunit;

namespace QuaneRel.Tests.Client
{
    public class ConnectTests : IClassFixture<ServerFixture>
    {
        private readonly ServerFixture _f;

        public ConnectTests(ServerFixture f)
        {
            _f = f;
        }

        [Fact]
        public void C1_RegisterThenAuthenticateByTokenAndByDeviceKey()
        {
            var client = _f.NewClient();
            // Registration answers with a record holding the new user's info and a token, and the
            // token is reused below; the asserts pin the starting account of 500 coins with class
            // 1 as the selected character.
            var restore = ServerFixture.Await(client, client.ConnectWithRegister("DE", "tests"));
            ServerFixture.Until(client, () => client.State == ClientState.Authenticated);
            Assert.Equal(restore.Info.Id, client.User.Id);
            Assert.Equal(500, client.User.DbEntity.Coins);
            Assert.Equal(1, client.User.DbEntity.SelectedCharacter.PublicInfo.ClassId);
            client.Dispose();

            // A second, separate connection with that token must reach the same user id; its
            // device key is read while connected, for the third login.
            var again = _f.NewClient();
            Assert.True(ServerFixture.Await(again, again.ConnectWithAuthenticate(restore.Token)));
            Assert.Equal(restore.Info.Id, again.User.Id);
            var key = again.User.DbEntity.DeviceAuthKey;
            again.Dispose();

            // The legacy path logs in with the device key alone and must reach the same user.
            var legacy = _f.NewClient();
            Assert.True(ServerFixture.Await(legacy, legacy.ConnectWithLegacyAuthenticate(key)));
            Assert.Equal(restore.Info.Id, legacy.User.Id);
            legacy.Dispose();
        }

        [Fact]
        public void C2_RestoreTheAccountByFacebookGoogleAndGameCenter()
        {
            var client = _f.Registered();
            var id = client.User.Id;
            // The external ids are built from the user id, so with 7000 added user 3 gets Facebook
            // id 7003, a different one for each registered user.
            Assert.True(ServerFixture.Await(client, client.MasterService.SetFacebook(7000 + id, new long[0])));
            // The test server learns the Google token before it is linked; the Facebook and Game
            // Center sign-ins are added after the client is gone, ahead of the restorations that
            // pass those tokens.
            _f.Server.AddSignIn("google-token-" + id, "android-" + id);
            Assert.Equal(SetAuthenticationFactorResponse.Ok, ServerFixture.Await(client, client.MasterService.SetGooglePlayService("google-token-" + id)));
            Assert.Equal(SetAuthenticationFactorResponse.Ok, ServerFixture.Await(client, client.MasterService.SetGameCenter("gc-" + id, null)));
            client.Dispose();
            _f.Server.AddSignIn("fb-token-" + id, (7000 + id).ToString());
            _f.Server.AddSignIn("gc-signature-" + id, "gc-" + id);

            Assert.Equal(id, Restore(r => r.InitiateOperationByFacebook(7000 + id, "fb-token-" + id)));
            Assert.Equal(id, Restore(r => r.InitiateOperationByGooglePlayService("google-token-" + id)));
            Assert.Equal(id, Restore(r => r.InitiateOperationByGameCenter(new GameCenterAuthArgs("gc-" + id, 1, "bundle", "gc-signature-" + id, "salt", "url"))));
            // A token the server never learned fails the restoration, which Restore reports as 0.
            Assert.Equal(0, Restore(r => r.InitiateOperationByFacebook(7000 + id, "forged")));
        }

        /// <summary>
        /// The restored user's id, 0 when restoration failed; the new token then logs that user in.
        /// </summary>
        private int Restore(Action<AuthKeyRestorationClient> initiate)
        {
            using (var restoration = new AuthKeyRestorationClient(_f.Server.MasterAddress, "tests"))
            {
                RestoreAuthKeyResponse restored = null;
                var failed = false;
                // The outcome is only seen through these callbacks, so the loop calls
                // ConsumeEvents every 5 ms until one has run or 5 seconds pass; failure and
                // timeout both give 0.
                restoration.OnSucceded += (s, r) => restored = r;
                restoration.OnFailed += (s, r) => failed = true;
                initiate(restoration);
                var watch = System.Diagnostics.Stopwatch.StartNew();
                while (restored == null && !failed && watch.ElapsedMilliseconds < 5000)
                {
                    restoration.ConsumeEvents();
                    System.Threading.Thread.Sleep(5);
                }
                if (restored == null)
                    return 0;
                // Logging in with the new token shows that it belongs to the restored account; the
                // id is read from the client after Dispose.
                var client = _f.NewClient();
                Assert.True(ServerFixture.Await(client, client.ConnectWithAuthenticate(restored.Token)));
                client.Dispose();
                return client.User.Id;
            }
        }

        [Fact]
        public void C16_NearestGameServerIsFoundByPing()
        {
            // This client is asked for with the nearest-server check on, and the test passes once
            // the check reports success.
            var client = _f.NewClient(noNearestServerCheck: false);
            ServerFixture.Await(client, client.ConnectWithRegister("DE", "tests"));
            ServerFixture.Until(client, () => client.MasterService.IsNearestGameServerCheckSuccessed);
            client.Dispose();
        }

        [Fact]
        public void AnotherClientVersionIsRefusedWithTheRequiredOne()
        {
            using (var server = ServerFixture.StartServer("--client-version", "2.0.0.0"))
            {
                var client = _f.NewClient(server.MasterAddress);
                Assert.Null(ServerFixture.Await(client, client.ConnectWithRegister("DE", "tests")));
                Assert.Equal(DisconnectCause.InvalidAuthenticationVersion, client.DisconnectedCause);
                Assert.Equal("2.0.0.0", client.RequiredClientVersion);
            }
        }

        [Fact]
        public void BannedUserIsRefusedUntilTheBanEnds()
        {
            // the first user registered has id 1
            using (var server = ServerFixture.StartServer("--ban", "1=2100-01-01T00:00:00Z"))
            {
                // Registering on this fresh server creates user 1, so the ban applies at once, and
                // its end is read back as a UTC time.
                var client = _f.NewClient(server.MasterAddress);
                Assert.Null(ServerFixture.Await(client, client.ConnectWithRegister("DE", "tests")));
                Assert.Equal(DisconnectCause.Ban, client.DisconnectedCause);
                Assert.Equal(new DateTime(2100, 1, 1, 0, 0, 0, DateTimeKind.Utc), client.BanExpiration.Value);
            }
        }
    }
}
