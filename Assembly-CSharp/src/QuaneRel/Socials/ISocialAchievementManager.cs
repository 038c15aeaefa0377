namespace QuaneRel.Socials
{
    /// <summary>
    /// Turns game events into social-platform achievements once Configure has hooked them.
    /// </summary>
    public interface ISocialAchievementManager
    {
        void Configure();
    }
}
