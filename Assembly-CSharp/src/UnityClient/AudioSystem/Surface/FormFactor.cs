/*
 * Shape kinds for surface sound handling; a sphere is the only one defined.
 */
namespace UnityClient.AudioSystem.Surface
{
    public enum FormFactor
    {
        Sphere
    }
}
