/*
 * Byte-backed reasons damage can be vetoed; only invulnerability exists.
 */
namespace QuaneRel.InGame
{
    public enum DamageVetoMode : byte
    {
        Invulnerability,
    }
}
