/*
 * A weapon with a name, an owning hero, an attack type and a flag that allows or blocks hits.
 */
using UnityClient.Heroes.Models;

namespace UnityClient.Heroes.Weapons
{
    public interface IWeapon
    {
        string Name { get; }
        Hero Hero { get; set; }
        AttackType AttackType { get; }
        bool CanHit { get; set; }
    }
}
