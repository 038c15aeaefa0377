/*
 * Tints this buff's particle systems according to the owner's remaining HP while the buff is
 * active. Activate reads the first effect as a GradualHPEffectSettings and collects the particle
 * systems under the first particle. It colours them once for the current HP and again on each HP
 * change, until the owner dies or the buff is deactivated.
 */
using System;
using System.Linq;
using QuaneRel.Db.Model;
using QuaneRel.Db.Model.BuffSettings;
using QuaneRel.Db.Model.EffectSettings;
using UniRx;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace UnityClient.AbilitySystem.Buffs.Impls
{
    public class FinalFortressBuff : BasicBuff
    {
        private readonly Color32 GREEN_COLOR = new Color32(0, 255, 23, 255);
        private readonly Color32 BLUE_COLOR = new Color32(23, 207, 255, 255);
        private readonly Color32 RED_COLOR = new Color32(255, 66, 23, 255);
        private GradualHPEffectSettings _gradualHpEffect;
        /// <summary>
        /// Both start as Disposable.Empty, so Deactivate can dispose them even if Activate never
        /// subscribed.
        /// </summary>
        private IDisposable _hpDisposable = Disposable.Empty;
        private IDisposable _dieDisposable = Disposable.Empty;
        private ParticleSystem[] _particles;

        public FinalFortressBuff(BasicBuffSettings sharedSettings, Hero hero, UnityParticle[] particles, int buffActivateAnimatorParameter)
            : base(sharedSettings, hero, particles, buffActivateAnimatorParameter)
        {
        }

        internal override void Activate()
        {
            base.Activate();
            // Expects the first effect to be a GradualHPEffectSettings with at least two elements,
            // and at least one particle; otherwise SetColor or the next line fails.
            _gradualHpEffect = SharedSettings.Effects[0] as GradualHPEffectSettings;
            _particles = Particles[0].GetComponentsInChildren<ParticleSystem>();
            SetColor(Owner.Hp.Value);
            _hpDisposable = Owner.Hp.Subscribe(SetColor);
            // On death the HP subscription ends, so the colour stays as it was when the owner
            // died.
            _dieDisposable = Owner.IsDead.Where(v => v == true).Subscribe(_ => owner_OnDie());
            SimpleLogger.Logger.Log("owner hp = " + Owner.Hp);
        }

        private void owner_OnDie()
        {
            _hpDisposable.Dispose();
        }

        private void SetColor(int hp)
        {
            var greenColorMaximum = _gradualHpEffect.Elements[0].HP;
            SimpleLogger.Logger.Log(greenColorMaximum.ToString());
            var redColorMaximum = _gradualHpEffect.Elements[1].HP;
            SimpleLogger.Logger.Log(redColorMaximum.ToString());
            // Logs a third element when the effect has one.
            foreach (var element in _gradualHpEffect.Elements.Skip(2).Take(1))
            {
                SimpleLogger.Logger.Log(element.HP.ToString());
            }
            // Element HP values act as fractions of InitialHP. With 0.6 and 0.3 and InitialHP
            // 1000, HP 700 gives green, 450 gives blue and 200 gives red.
            if (hp >= _gradualHpEffect.Elements[0].HP * Owner.InitialHP)
            {
                SetColorToParticles(GREEN_COLOR);
                //GREEN
            }
            else if (hp < _gradualHpEffect.Elements[0].HP * Owner.InitialHP &&
                     hp >= _gradualHpEffect.Elements[1].HP * Owner.InitialHP)
            {
                SetColorToParticles(BLUE_COLOR);
            }
            else if (hp < _gradualHpEffect.Elements[1].HP * Owner.InitialHP)
            {
                //RED
                SetColorToParticles(RED_COLOR);
            }
        }

        /// <summary>
        /// Color32 arguments convert to Color here, so a channel value of 255 becomes 1.
        /// </summary>
        private void SetColorToParticles(Color color)
        {
            foreach(var p in _particles)
            {
                p.startColor = color;
            }
        }

        internal override void Deactivate()
        {
            base.Deactivate();
            _hpDisposable.Dispose();
            _dieDisposable.Dispose();
            SimpleLogger.Logger.Log();
        }
    }
}
