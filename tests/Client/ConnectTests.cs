using System;
using QuaneRel.Client;
using Xunit;

namespace QuaneRel.Tests.Client
{
    [Collection("Server")]
    public class ConnectTests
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
            var restore = ServerFixture.Await(client, client.ConnectWithRegister("DE", "tests"));
            ServerFixture.Until(client, () => client.State == ClientState.Authenticated);
            Assert.Equal(restore.Info.Id, client.User.Id);
            Assert.Equal(500, client.User.DbEntity.Coins);
            Assert.NotEmpty(client.StaticData.Classes);
            client.Dispose();

            var again = _f.NewClient();
            Assert.True(ServerFixture.Await(again, again.ConnectWithAuthenticate(restore.Token)));
            Assert.Equal(restore.Info.Id, again.User.Id);
            var key = again.User.DbEntity.DeviceAuthKey;
            again.Dispose();

            var legacy = _f.NewClient();
            Assert.True(ServerFixture.Await(legacy, legacy.ConnectWithLegacyAuthenticate(key)));
            Assert.Equal(restore.Info.Id, legacy.User.Id);
            legacy.Dispose();
        }
    }
}
