/*
 * Plays one-shot combat sounds for a hero. Configure subscribes to the hero's block, strike,
 * death, damage, respawn and hit-point notifications. Each handler loads a clip from Resources by
 * path and plays it on the injected audio source. Destroy undoes both the event subscriptions and
 * the Rx subscriptions in the composite, and it needs Configure to have run first.
 */
using System;
using UniRx;
using Uniject;
using UnityClient.Unsorted;
using UnityEngine;
using UnityClient.Heroes.Models;

namespace UnityClient.AudioSystem
{
    public class FightHeroAudio : TestableComponent, IDestoyable
    {
        #region fields 
        private readonly IAudioSource _audioSource;
        /// <summary>
        /// Holds the IsDead and Hp subscriptions so that Destroy can dispose them together.
        /// </summary>
        private readonly CompositeDisposable _disposables = new CompositeDisposable();

        private Hero _owner;
        #endregion

        #region constructor
        public FightHeroAudio(TestableGameObject obj, IAudioSource audioSource) : base(obj)
        {
            _audioSource = audioSource;
        }
        #endregion

        #region public methods
        public void Configure(Hero owner)
        {
            _owner = owner;
            _owner.OnAttackBlocked += owner_OnAttackBlocked;
            _owner.OnNewStrike += owner_OnNewStrike;
            // Only a true value triggers the death sound, so setting it back to false plays
            // nothing.
            _owner.IsDead
                .Where(v => v)
                .Subscribe(_ => owner_OnDie())
                .AddTo(_disposables);
            _owner.OnDamaged += owner_OnDamaged;
            _owner.OnRespawned += owner_OnRespawned;
            _owner.Hp.Subscribe(ChangeOwnerHp).AddTo(_disposables);
        }

        private void PlaySound(string resource)
        {
            // The clip is loaded on every call. A path with no AudioClip is skipped without any
            // message.
            var clip = Resources.Load(resource, typeof(AudioClip)) as AudioClip;
            if (clip != null)
            {
                _audioSource.playOneShot(clip);
            }
        }

        #endregion

        #region Owner events

        private void owner_OnAttackBlocked()
        {
            PlaySound("Sounds/Impact 1");
        }

        private void owner_OnNewStrike(int strikeNumber, bool chargeAttack)
        {
            // The strike number is appended to the path, so strike 2 loads "Sounds/strike_2".
            PlaySound("Sounds/strike_" + strikeNumber);
        }

        private void ChangeOwnerHp(int hp)
        {
        }


        private void owner_OnDamaged(IAttacker attacker, int damage, float chargeK, int abilityId)
        {
            if (attacker == null || attacker.Transform == null)
                return;
            // GetDot is positive when the attacker is behind the owner. With the owner at the
            // origin facing +z, an attacker at z=3 gives direction (0,0,-3) and dot -3, so Impact
            // 7 plays. An attacker at z=-3 gives +3 and the voice clip. The direction is not
            // normalized, so the 0.2 threshold also depends on distance.
            if (GetDot(attacker.Transform) < 0.2f)
            {
                PlaySound("Sounds/Impact 7");
            }
            else
            {
                PlaySound("Sounds/Voice Approve 2");
            }
        }

        private void owner_OnDie()
        {
            PlaySound("Sounds/Male Death 1");
        }

        private void owner_OnRespawned()
        {
        }
        #endregion

        #region private methods
        private float GetDot(ITransform attaker)
        {
            float dot = 0;
            // Missing data yields 0, which is below 0.2 and so selects Impact 7.
            if (_owner == null || _owner.Transform == null || attaker==null)
                return dot;
            var direction = _owner.Position - attaker.Position;

            dot = Vector3.Dot(_owner.ForwardDirection, direction);
            return dot;
        }
        #endregion

        public void Destroy()
        {
            _owner.OnAttackBlocked -= owner_OnAttackBlocked;
            _owner.OnNewStrike -= owner_OnNewStrike;
            _owner.OnDamaged -= owner_OnDamaged;
            _owner.OnRespawned -= owner_OnRespawned;
            _disposables.Clear();
        }
    }
}
