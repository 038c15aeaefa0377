/*
 * Decides whether the local hero may attack: it must not be dead, not attack-stunned and not on
 * cooldown. SetHero must be called before CanMakeAttack is read, and StartAttack passes on to the
 * shared cooldown handler.
 */
using UnityClient.Heroes;
using UnityClient.Heroes.Models;

namespace QuaneRel.Heroes.Controllers
{
    public class LocalHeroAttackChecker
    {
        private readonly AttackCooldownHandler _attackCooldownHandler;

        private Hero _hero;

        public LocalHeroAttackChecker(AttackCooldownHandler attackCooldownHandler)
        {
            _attackCooldownHandler = attackCooldownHandler;
        }

        public bool CanMakeAttack
        {
            get { return !_hero.IsDead.Value && !_hero.AttackStunned && !_attackCooldownHandler.IsCooldown; }
        }

        public void SetHero(Hero hero)
        {
            _hero = hero;
        }

        public void StartAttack()
        {
            _attackCooldownHandler.StartAttack();
        }
    }
}
