/*
 * A power value together with a fractional progress figure.
 */
namespace UnityClient.Entities.UserInfo
{
    public interface IPower
    {
        int Value { get; }
        float Progress { get; }
    }
}
