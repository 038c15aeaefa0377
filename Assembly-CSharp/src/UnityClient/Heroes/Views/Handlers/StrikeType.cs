/*
 * The two strike kinds: fast and power.
 */
namespace UnityClient.Heroes.Views.Handlers
{
    public enum StrikeType
    {
        Fast,
        Power
    }
}
