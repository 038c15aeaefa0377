/*
 * The user's experience level. XP can be set. It exposes the level, its starting and ending XP,
 * and its progress, a category with its progress as a fraction and as a percent, and whether the
 * maximum is reached.
 */
namespace UnityClient.Entities.UserInfo
{
    public interface IUserLevel
    {
        int Xp { get; set; }
        int Level { get; }
        float LevelProgress { get; }
        int Category { get; }
        float CategoryProgress { get; }
        float CategoryProgressInPercent { get; }
        int BeginXPForCurrentLevel { get; }
        int EndXPForCurrentLevel { get; }
        bool IsMax { get; }
    }
}
