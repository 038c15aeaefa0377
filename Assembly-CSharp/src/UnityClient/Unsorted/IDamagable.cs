/*
 * Takes damage from an attacker, with a charge factor and an ability id.
 */
namespace UnityClient.Unsorted
{
    public interface IDamagable
    {
        void HandleDamage(IAttacker attacker, int damage, float chargeK, int abilityId);
    }
}
