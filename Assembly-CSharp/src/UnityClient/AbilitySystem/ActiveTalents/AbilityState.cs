/*
 * Lists the phases an ability moves through: none, ready, casting, or in cooldown.
 */
namespace UnityClient.AbilitySystem.ActiveTalents
{
    public enum AbilityState
    {
        None,
        Ready,
        Casting,
        InCooldown
    }
}
