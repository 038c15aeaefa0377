/*
 * Drives an arrow that points from a hero toward the king. Activate stores both heroes and starts
 * a per-frame update. Each update hides the arrow when the king is close or roughly ahead;
 * otherwise it turns the arrow by a z angle. Release hides the arrow, stops the updates and drops
 * both heroes.
 */
using System;
using UniRx;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace UI.Match.Hud.KingIndicator
{
    public class KingIndicatorContext : EZData.Context
    {
        private System.IDisposable _updateDisposable = UniRx.Disposable.Empty;
        private Hero _king;
        private Hero _hero;

        private readonly EZData.Property<UnityEngine.Quaternion> _privateRotationProperty = new EZData.Property<UnityEngine.Quaternion>();
        public EZData.Property<UnityEngine.Quaternion> RotationProperty
        {
            get
            {
                return _privateRotationProperty;
            }
        }
        public UnityEngine.Quaternion Rotation
        {
            get
            {
                return RotationProperty.GetValue();
            }
            set
            {
                RotationProperty.SetValue(value, false);
            }
        }

        private readonly EZData.Property<bool> _privateActivatedProperty = new EZData.Property<bool>();
        public EZData.Property<bool> ActivatedProperty
        {
            get
            {
                return _privateActivatedProperty;
            }
        }
        public bool Activated
        {
            get
            {
                return ActivatedProperty.GetValue();
            }
            set
            {
                ActivatedProperty.SetValue(value, false);
            }
        }

        public KingIndicatorContext()
        {
            
        }

        public void Activate(Hero king, Hero hero)
        {
            // When the hero is the king, nothing happens and Activated keeps its earlier value.
            if (king == hero)
                return;

            _king = king;
            _hero = hero;

            Activated = true;

            // Disposing the earlier subscription first means repeated Activate calls leave only
            // one per-frame update running.
            this._updateDisposable.Dispose();
            // The filter tests the captured king argument, not the _king field. Release stops
            // updates by disposing the subscription.
            this._updateDisposable = UniRx.Observable.EveryUpdate().Where(x => king != null)
                .Subscribe(_ =>
                {
                    Update();
                });
        }

        public void Release()
        {
            Activated = false;
            _updateDisposable.Dispose();
            _king = null;
            _hero = null;
        }

        private void Update()
        {
            // Squared distance, so the threshold of 2.0 hides the arrow within about 1.41 units of
            // the king.
            var distance = (_hero.Position - _king.Position).sqrMagnitude;

            Activated = distance > 2.0f;
            if (!Activated)
                return;

            var direction = _king.Position - _hero.Position;
            // The height difference is dropped, so only the horizontal direction counts.
            direction.y = 0.0f;
            direction.Normalize();

            var dot = Vector3.Dot(_hero.ForwardDirection, direction);

            // With a unit forward vector, the arrow shows only when the king is more than about 78
            // degrees off the facing direction, since the dot product is then at most 0.2.
            Activated = dot <= 0.2f;
            if (!Activated)
                return;

            // The sign of the cross product's y picks the side: a positive y gives -1, anything
            // else gives 1.
            var sign = (Vector3.Cross(_hero.ForwardDirection, direction).y > 0.0f) ? -1 : 1;
            
            // Maps the dot product to degrees. A dot of 0.2 gives 72, a perpendicular king (dot 0)
            // gives 90, and a king straight behind (dot -1) gives 180.
            var angle = (1 - dot)*90.0f*sign;

            Rotation = Quaternion.Euler(0.0f, 0.0f, angle);
        }
    }
}
