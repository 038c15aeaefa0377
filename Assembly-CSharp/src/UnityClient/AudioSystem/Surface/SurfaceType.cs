/*
 * Kinds of surface used for surface interaction. Unknown is first, so a default SurfaceType value
 * is Unknown.
 */
namespace UnityClient.AudioSystem.Surface
{
    public enum SurfaceType
    {
        Unknown,
        Ground,
        Wood,
        Stone,
        Water
    }
}
