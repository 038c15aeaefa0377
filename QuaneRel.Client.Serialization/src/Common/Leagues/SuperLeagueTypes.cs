namespace QuaneRel.Common.Leagues
{
    /// <summary>
    /// Please note, the element values of each enum are used in the balance file!
    /// Please note! Don't mix them! Both enums should have unique values of their own
    /// </summary>
    public enum UserSuperLeague
    {
        //increasing order with balanced magnitude
        Platinum = 1,
        Gold = 2,
        Silver = 3,
        Iron = 4,
        Bronze = 5,
    }

    /// <summary>
    /// The balance file refers to these by number, so each value must stay unique within this enum
    /// and must not be renumbered.
    /// </summary>
    public enum GuildSuperLeague
    {
        Diamond = 1,
        Ruby = 2,
        Emerald = 3,
        Amethyst = 4,
        Amber = 5,
    }
}
