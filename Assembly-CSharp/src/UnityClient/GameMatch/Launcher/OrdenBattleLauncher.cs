namespace UnityClient.GameMatch.Launcher
{
    /// <summary>
    /// Launcher of a guild battle: the player checks in to the guild's battle instead of asking for
    /// matchmaking.
    /// </summary>
    public class OrdenBattleLauncher : MatchLauncher
    {
        public OrdenBattleLauncher(INetworkManager networkManager)
            : base(networkManager)
        {
        }

        protected override void RequestMatch(Map map)
        {
            NetworkManager.Client.MasterService.GuildService.BattleCheckIn();
        }
    }
}
