/*
 * Value type holding a hero's attack, speed, defence and damage numbers, with read-only fields, a
 * zero-valued Empty instance and a text form for logs.
 */
namespace Logic.Heroes.Models
{
    public struct HeroBattleStats
    {
        public readonly int Attack;
        public readonly float Speed;
        public readonly int Deffence;
        public readonly int Damage;

        public HeroBattleStats(int attack, float speed, int deffence, int damage)
        {
            Attack = attack;
            Speed = speed;
            Deffence = deffence;
            Damage = damage;
        }

        public override string ToString()
        {
            // The text lists attack, defence, speed, damage, which is not the constructor's
            // argument order.
            return string.Format(@"HeroBattleStats: Atk = {0}, Def = {1}, Spd = {2}, Dmg={3}", Attack, Deffence, Speed, Damage);
        }

        public static HeroBattleStats Empty = new HeroBattleStats(0, 0, 0, 0);
    }
}
