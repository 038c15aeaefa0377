/*
 * Window kinds used to register, find, show and report windows by type, from the stat panel and
 * store through the social and guild screens.
 */
namespace UnityClient.UI
{
    public enum WindowType
    {
        StatPanel,
        Store,
        TopScreen,
        Main,
        Heroes,
        Armory,
        Social,
        Settings,
        League,
        CreateEmblem,
        BattleInvites,
        MatchingScreen,
        Friends,
        Chest,
        Talents,
        Tiers,
        Search,
        BlackList,
        GuildResearch,
        /// <summary>
        /// No window.
        /// </summary>
        Unknown
    }
}
