/*
 * What a tracker marks: a live or dead hero, or an enemy or friendly flag.
 */
namespace UnityClient.GameMatch.TrackingSystem
{
    public enum TrackerType
    {
        HeroAlive,
        HeroDead,
        EnemyFlag,
        FriendlyFlag
    }
}
