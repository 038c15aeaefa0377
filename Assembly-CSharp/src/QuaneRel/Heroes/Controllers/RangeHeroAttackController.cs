/*
 * Ranged attack that fires a throwable at the first target through the shared HeroShootHandler and
 * then runs the base attack logic; Clear also tears down throwables still in flight.
 */
using System.Collections.Generic;
using UnityClient.GameMatch.ShootSystem;

namespace QuaneRel.Heroes.Controllers
{
    public class RangeHeroAttackController : BasicHeroAttackController
    {
        private readonly HeroShootHandler _heroShootHandler;

        public RangeHeroAttackController(HeroShootHandler heroShootHandler)
        {
            _heroShootHandler = heroShootHandler;
            // Passes the delegate stored in the field at construction time; assigning the field
            // again later does not change what the shoot handler calls.
            _heroShootHandler.SetAttackSucceedAction(_attackSucceedAction);
        }

        public override bool MakeAttack(List<IAimable> targets)
        {
            // With no targets the throwable is still thrown, with a null target.
            IAimable firstTarget = targets.Count > 0 ? targets[0] : null;
            _heroShootHandler.Shoot(_hero, firstTarget, _dummy.ShootPoint, _dummy.ThrowDelayInSec);
            return base.MakeAttack(targets);
        }

        public override void Clear()
        {
            base.Clear();
            _heroShootHandler.Clear();
        }
    }
}
