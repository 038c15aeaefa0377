namespace UnityClient.Marketing.DailyBonuses
{
    /// <summary>
    /// Daily bonus calendar of the user.
    /// </summary>
    public interface IDailyBonusModule
    {
    }
}
