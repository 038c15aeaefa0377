/*
 * Older data-bound crosshair model whose Visible, Position and Color properties are read by a
 * bound view. SetOwner hides it for melee heroes; for ranged heroes it shows on damage-zone
 * status, hides and resets on no-target status, and after each respawn runs a per-frame lerp of
 * Position toward the target while a target id is set. Setting CurrentTargetActorId to a new id
 * restarts that move in yellow, which turns green once the move is far enough along; with stamina
 * not full the colour stays translucent grey. Death stops the per-frame update until the next
 * respawn.
 */
using System;
using EZData;
using UI.Match.Hud.Crosshair.Sight;
using UniRx;
using UnityClient.MeleeSystem;
using UnityClient.Unsorted;
using UnityEngine;

namespace UI.Match.Hud
{
    [System.Obsolete("Use ComplexCrosshairHandler instead")]
    public class CrosshairHandler : Context, IDestoyable
    {
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private IDisposable _updateDisposable = Disposable.Empty;

        public Transform TargetPosition;

        /// <summary>
        /// -1 means no target; the previous id is used to detect when a different target is set.
        /// </summary>
        private int _prevTargetActorId = -1;
        private int _currentTargetActorId = -1;

        
        private enum State
        {
            None,
            Move,
            Fire
        }

        private State _state;
        private UnityClient.Heroes.Models.Hero _owner;
        private Color passiveColor;
        private Vector3 StartCrosshairPos;
        
        private bool _targetAvaible;
        private bool _targetIsLostAlready;
        private float _deltaMove;
        private bool _staminaFull;
        public CrosshairHandler()
        {
            // Translucent grey used when there is no target or stamina is not full.
            passiveColor = new Color(0.5f, 0.5f, 0.5f, 0.3f);
            Color = passiveColor;
            _state = State.None;
            _staminaFull = true;
        }
        
        public void SetOwner(UnityClient.Heroes.Models.Hero owner)
        {
            _owner = owner;
            // Melee heroes stay hidden and get no subscriptions.
            Visible = !_owner.Melee;
            
            if (_owner.Melee) return;
            _owner.OnRespawned += hero_OnRespawned;
            _owner.IsDead.Where(v => v).Subscribe(_ => hero_OnDie());

            _owner.ShootManager.AimManager.TargetStatus
                .Where(s => s == AimZone.DamageZone)
                .Subscribe(_ => FoundTarget()).AddTo(_disposables);

            _owner.ShootManager.AimManager.TargetStatus
                .Where(s => s == AimZone.None)
                .Subscribe(_ => LostTarget()).AddTo(_disposables);
            
            // Position at setup becomes the home position that LostTarget restores and
            // ExpectedPostition returns when no target is available.
            StartCrosshairPos = Position;
        }

        private void hero_OnRespawned()
        {
            // Each frame with a target, Position moves toward ExpectedPostition by a factor equal
            // to the time since the target was set; at 60 fps _deltaMove passes 0.6 after about 37
            // frames, switching to the fire state, and once it exceeds 1 Position just follows the
            // target.
            _updateDisposable = Observable.EveryUpdate().Where(x => CurrentTargetActorId != -1).Subscribe(_ =>
            {
                if (_deltaMove <= 1f)
                {
                    Position = Vector3.Lerp(Position, ExpectedPostition, _deltaMove);

                    _deltaMove += Time.deltaTime;
                    if (_targetAvaible && _deltaMove > 0.6f)
                    {
                        Color = _staminaFull ? Color.green : passiveColor;
                        _state = State.Fire;
                    }
                }
                else
                {
                    Position = ExpectedPostition;
                }
            });
        }

        private void hero_OnDie()
        {
            _updateDisposable.Dispose();
        }
        
        private void FoundTarget()
        {
            Visible = true;
        }

        private void LostTarget()
        {
            // The reset runs once per loss; further no-target statuses only keep the crosshair
            // hidden until a new target id arrives.
            if (!_targetIsLostAlready)
            {
                _targetIsLostAlready = true;
                _prevTargetActorId = -1;
                _targetAvaible = false;
                Color = passiveColor;
                _state = State.None;
                _deltaMove = 0;
                _currentTargetActorId = -1;
                Position = StartCrosshairPos;
            }

            Visible = false;
        }
        
        public int CurrentTargetActorId
        {
            get { return _currentTargetActorId; }
            set
            {
                _currentTargetActorId = value;

                // Reassigning the same id changes nothing; a different id restarts the move, and
                // because LostTarget sets the previous id to -1, a target that is lost and
                // reacquired counts as new.
                if (value != _prevTargetActorId)
                {
                    _targetAvaible = true;
                    Color = _staminaFull ? Color.yellow : passiveColor;
                    _state = State.Move;
                    _deltaMove = 0;
                    _prevTargetActorId = value;
                    _targetIsLostAlready = false;
                }
            }
        }

        /// <summary>
        /// Falls back to world zero when no target transform is assigned.
        /// </summary>
        private Vector3 ExpectedPostition =>
            (_targetAvaible
                 ? (TargetPosition != null ? TargetPosition.position : Vector3.zero)
                 : StartCrosshairPos);


        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        /// <summary>
        /// Each bound value is kept in an EZData Property, and the plain property beside it reads
        /// or writes that Property's value.
        /// </summary>
        public Property<bool> VisibleProperty
        {
            get { return _privateVisibleProperty; }
        }
        
        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }
        
        private readonly Property<Vector3> _privatePositionProperty = new Property<Vector3>();
        public Property<Vector3> PositionProperty
        {
            get { return _privatePositionProperty; }
        }
        
        public Vector3 Position
        {
            get { return PositionProperty.GetValue(); }
            set { PositionProperty.SetValue(value); }
        }
        
        private readonly Property<Color> _privateColorProperty = new Property<Color>();
        public Property<Color> ColorProperty
        {
            get { return _privateColorProperty; }
        }
        
        public Color Color
        {
            get { return ColorProperty.GetValue(); }
            set { ColorProperty.SetValue(value); }
        }
        

        /// <summary>
        /// With full stamina the colour follows the state (fire green, move yellow, otherwise
        /// grey); without it the colour is always grey.
        /// </summary>
        private void ChangeStamina(bool staminaFull)
        {
            _staminaFull = staminaFull;

            if (_staminaFull)
            {
                switch (_state)
                {
                    case State.Fire:
                        Color = Color.green;
                        break;
                    case State.Move:
                        Color = Color.yellow;
                        break;
                    default:
                        Color = passiveColor;
                        break;
                }
            }
            else
            {
                Color = passiveColor;
            }
        }

        public void Destroy()
        {
            // Clears the aim-status subscriptions, detaches the respawn handler and stops the
            // per-frame update.
            _disposables.Clear();
            if (_owner != null) _owner.OnRespawned -= hero_OnRespawned;
            _updateDisposable.Dispose();
        }
    }//end  CrosshairHandler
}
