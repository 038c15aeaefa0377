/*
 * Inner sight that adds a hit reaction: while locked in the damage zone it listens to the local
 * hero's current target and fires the Animator's damage trigger when the local hero is the
 * attacker. Leaving the damage zone, searching, resetting or destroying drops that subscription,
 * and visibility is set through the MainSight canvas group's alpha.
 */
using QuaneRel.Heroes.Mediators;
using UI.Match.Hud.Crosshair.Sight;
using UniRx;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Unsorted;
using UnityEngine;

namespace UI.Match.Hud.Crosshair.Sight
{
    public class InnerSight : BasicSight
    {
        public CanvasGroup MainSight;
        
        private IAimable _currentTarget;
        
        private void Start()
        {
        }

        public override void LockTargetInDamageZone(Transform remoteSight)
        {
            // Clears any pending damage trigger before the lock animation restarts.
            Animator.ResetTrigger("damage");
            
            base.LockTargetInDamageZone(remoteSight);
            
            // A target is subscribed only when none is held, so repeated damage-zone locks do not
            // attach the handler twice.
            if (_currentTarget == null && LocalMediator.Hero.CurrentTarget != null)
            {
                _currentTarget = LocalMediator.Hero.CurrentTarget;
                _currentTarget.OnDamaged += target_OnDamaged;
            }
        }

        public override void LockTargetInPotentialZone(Transform remoteSight)
        {
            base.LockTargetInPotentialZone(remoteSight);
            UnSubscribeFromTarget();
        }

        public override void SetSearchTargetStatus(Vector3 searchTargetPosition) 
        {
            base.SetSearchTargetStatus(searchTargetPosition);
            
            UnSubscribeFromTarget();
        }

        private void target_OnDamaged(IAttacker attacker, int damage, float chargeK, int abilityId)
        {
            // Hits from other attackers, or with no attacker, are ignored.
            if (attacker != null && attacker.ActorId == LocalMediator.Hero.ActorId)
            {
                Animator.SetTrigger("damage");
            }
        }

        public override void Reset()
        {
            base.Reset();
            
            UnSubscribeFromTarget();
        }

        /// <summary>
        /// Does nothing when no target is held, so each exit path can call it.
        /// </summary>
        private void UnSubscribeFromTarget()
        {
            if (_currentTarget != null)
            {
                _currentTarget.OnDamaged -= target_OnDamaged;
                _currentTarget = null; 
            }
        }

        public override bool Visible
        {
            set
            {
                MainSight.alpha = value ? 1 : 0;
            }
        }

        public override void Destroy()
        {
            base.Destroy();
            
            UnSubscribeFromTarget();
        }
    }//end InnerSight
}
