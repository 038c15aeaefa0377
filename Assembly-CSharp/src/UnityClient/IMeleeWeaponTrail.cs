using UnityClient.Heroes.Models;

namespace UnityClient
{
    /// <summary>
    /// Weapon trail effect of a melee hero, played per strike of a combo.
    /// </summary>
    public interface IMeleeWeaponTrail
    {
        bool[] EmitsStrikes { set; }

        float[] EmitsStrikesTime { set; }

        Hero Owner { set; }

        /// <summary>
        /// strikeNumber starts at 1.
        /// </summary>
        void SetEmit(int strikeNumber);
    }
}
