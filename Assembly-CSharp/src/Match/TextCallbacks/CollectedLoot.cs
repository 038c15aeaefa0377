/*
 * Pooled pickup effect for one loot type. Awake caches the transform, the animator on the first
 * child, the starting parent and local position, and the particle systems on this object and its
 * children. LootPickupPool calls HandleGet when a pickup of this Type is collected, which plays
 * the pickup animation, runs the particles for 25 frames and plays a sound chosen by Type.
 * HandleRelease reverses this: it restores the cached parent and position, sets the animator to
 * idle and clears leftover particles.
 */
using System;
using QuaneRel.InGame.Lootable;
using UniRx;
using UnityClient.PoolManager;
using UnityEngine;

namespace Match.TextCallbacks {
    public class CollectedLoot : MonoBehaviour ,IPoolable {
        /// <summary>
        /// LootPickupPool.GetByType and Release find instances by matching this field.
        /// </summary>
        public LootableObjectType Type;
        private const float rotationSpeed = 15f;
        
        private Transform _cachedTr;
        private Transform _orignParent;
        private Vector3 _orignPosition;
        private Animator _animator;
        private ParticleSystem[] _particles;
        private IDisposable _particleDisposable = UniRx.Disposable.Empty;

        private bool _canRotate;

        private void Awake() {
            _cachedTr = transform;
            // GetChild(0) needs at least one child. The animator may still be null, and both
            // HandleGet and HandleRelease check for that.
            _animator = _cachedTr.GetChild(0).GetComponent<Animator>();
            _orignParent = _cachedTr.parent;
            _orignPosition = _cachedTr.localPosition;
            // Includes any particle system on this object itself as well as on its descendants.
            _particles = GetComponentsInChildren<ParticleSystem>();
        }

        public Transform CachedTransform
        {
            get
            {
                return _cachedTr;
            }
        }

        public void HandleGet()
        {
            _canRotate = true;
            if (_animator != null) _animator.SetTrigger("pickup");
            foreach (var particle in _particles) {
                particle.Play();
            }
            
            // One-shot timer: after 25 frames the particles stop emitting and the subscription
            // disposes itself.
            _particleDisposable = Observable.TimerFrame(25).Subscribe((t1) => {
                foreach (var particle in _particles) {
                    particle.Stop();
                }
                
                _particleDisposable.Dispose();
            });

            PlayLootPickUpSound();
        }

        /// <summary>
        /// Types not listed play no sound; ArmorUp and Dodge share the defence sound, and ExperiencePoint and
        /// EarthTrap share the star sound.
        /// </summary>
        private void PlayLootPickUpSound()
        {

            switch (Type)
            {
                case LootableObjectType.Coin:
                    AudioManager.Instance.PlayBattleSound(BattleSound.Battle.PickUpCoin);
                    break;
                case LootableObjectType.Gold:
                    AudioManager.Instance.PlayBattleSound(BattleSound.Battle.PickUpGem);
                    break;
                case LootableObjectType.ExperiencePoint:
                    AudioManager.Instance.PlayBattleSound(BattleSound.Battle.PickUpStar);
                    break;
                case LootableObjectType.Life:
                    AudioManager.Instance.PlayBattleSound(BattleSound.Battle.PickUpLife);
                    break;
                case LootableObjectType.Potion:
                    AudioManager.Instance.PlayBattleSound(BattleSound.Battle.PickUpEnergy);
                    break;
                case LootableObjectType.ArmorUp:
                    AudioManager.Instance.PlayBattleSound(BattleSound.Battle.PickUpDefence);
                    break;
                case LootableObjectType.Dodge:
                    AudioManager.Instance.PlayBattleSound(BattleSound.Battle.PickUpDefence);
                    break;
                case LootableObjectType.AttackUp:
                    AudioManager.Instance.PlayBattleSound(BattleSound.Battle.PickUpAttack);
                    break;
                case LootableObjectType.SpeedUp:
                    AudioManager.Instance.PlayBattleSound(BattleSound.Battle.PickUpSpeed);
                    break;
                case LootableObjectType.EarthTrap:
                    AudioManager.Instance.PlayBattleSound(BattleSound.Battle.PickUpStar);
                    break;
            }
        }

        public void HandleRelease()
        {
            // Puts the object back under the parent captured in Awake, undoing any reparenting
            // done while it was in use.
            _cachedTr.parent = _orignParent;
            _cachedTr.localPosition = _orignPosition;
            _canRotate = false;
            
            if (_animator != null) _animator.SetTrigger("idle");
            foreach (var particle in _particles) {
                // Clear removes particles that are still alive, so the next pickup does not show
                // old ones.
                particle.Clear();
            }
        }
    }
}
