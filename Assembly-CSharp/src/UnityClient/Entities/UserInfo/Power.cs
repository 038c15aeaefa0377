using QuaneRel.Common.GameBalance;

namespace UnityClient.Entities.UserInfo
{
    /// <summary>
    /// Hero power shown in the header: the level the selected hero's class reaches with the given
    /// experience, and the progress towards the next one.
    /// </summary>
    public class Power : IPower
    {
        public Power(int xp)
        {
            var client = NetworkManager.Instance.Client;
            CharacterClassBalance balance = client.Balance.Player.Class(client.User.DbEntity.SelectedCharacter.PublicInfo.Class);
            Value = balance.GetCurrentLevelByXP(xp);
            int beginXp = balance.GetMinXPForLevel(Value);
            int delta = balance.GetXPDeltaToNextLevel(Value);
            Progress = delta > 0 ? (float)(xp - beginXp) / delta : 1f;
        }

        public int Value { get; private set; }

        public float Progress { get; private set; }
    }
}
