/*
 * Base behaviour for a crosshair sight that can be reparented onto a remote transform and slid
 * back to the centre of its parent. A per-frame Move subscription eases the private currentPos
 * toward zero, and LateUpdate copies it into the local position while _compencatePos is set,
 * overriding the Animator's pose for that frame. State methods dispose the previous move and
 * animator subscriptions before starting new ones, so a new state replaces the earlier steps
 * rather than running alongside them. Animator flag changes wait until the object is active in the
 * hierarchy.
 */
using System;
using QuaneRel.Heroes.Mediators;
using UniRx;
using UnityEngine;

namespace UI.Match.Hud.Crosshair.Sight
{
    public abstract class BasicSight : MonoBehaviour
    {
        private IDisposable _animDisposable = Disposable.Empty;
        private IDisposable _moveDisposable = Disposable.Empty;

        public abstract bool Visible { set; }

        protected RectTransform Transform
        {
            get { return _transform; }
        }

        public Animator Animator { get; private set; }

        /// <summary>
        /// Parent captured in Awake; search status and ResetPosition return the sight to it.
        /// </summary>
        private RectTransform _initialParent;
        private RectTransform _transform;
        /// <summary>
        /// Local position that LateUpdate applies while _compencatePos is set; Move eases it toward
        /// zero.
        /// </summary>
        private Vector3 currentPos;
        private bool _compencatePos;

        private void Awake()
        {
            _transform = GetComponent<RectTransform>();
            Animator = GetComponent<Animator>();
            
            _initialParent = (RectTransform)_transform.parent;
            
            // Starts easing from the initial local position, but the result is applied only after
            // a state method sets _compencatePos.
            Move(_transform.localPosition, Time.deltaTime * 10f);
        }

        protected LocalHeroMediator LocalMediator { get; private set; }
        
        public void SetLocalMediator(LocalHeroMediator localMediator)
        {
            LocalMediator = localMediator;
        }

        public void SetHeroSpeed(float speed)
        {
        }

        /// <summary>
        /// The factor is fixed at call time, not recomputed per frame: at 60 fps Time.deltaTime *
        /// 10 is about 0.17, and since the target is zero, Slerp shrinks currentPos's length to
        /// about 83% each frame, so an offset of 100 falls below 1 in about 26 frames.
        /// </summary>
        private void Move(Vector3 fromVector, float time) 
        {
            currentPos = fromVector;
            _moveDisposable = Observable.EveryUpdate().Subscribe(_ =>
            {
                currentPos = Vector3.Slerp(currentPos, Vector3.zero, time);
            });
        }

        public virtual void SetSearchTargetStatus(Vector3 searchTargetPosition)
        {
            _compencatePos = true;

            // Already under the original parent means there is nothing to undo; otherwise any
            // pending animator step is cancelled and the Animator stopped so it cannot override
            // the slide home.
            if (_transform.parent != _initialParent)
            {
                _animDisposable.Dispose();

                Animator.enabled = false;
                // Reparenting with world position kept and then reading the local position makes
                // the slide start from the sight's current on-screen place, expressed in the
                // original parent's space.
                _transform.SetParent(_initialParent);
                currentPos = _transform.localPosition;
                _transform.SetParent(_initialParent, false);
                
                _moveDisposable.Dispose();
                Move(_transform.localPosition, Time.deltaTime * 10f);
            }
        }

        public virtual void LockTargetInPotentialZone(Transform remoteSight)
        {
            _compencatePos = true;
            _moveDisposable.Dispose();
            _animDisposable.Dispose();

            // Reparenting is skipped when already under this remote sight; since no Move is
            // started, the sight stays fixed at currentPos relative to the remote sight.
            if (_transform.parent != remoteSight)
            {
                _transform.SetParent(remoteSight);
                currentPos = _transform.localPosition;
                _transform.SetParent(remoteSight, false);
            }
            
            var go = Animator.gameObject;
            // Waits for the first Update frame in which the object is active, sets the
            // potential-zone flags once and then disposes itself.
            _animDisposable = Observable.EveryUpdate().Where(v => go.activeInHierarchy).Subscribe(_ =>
            {
                Animator.enabled = true;
                Animator.SetBool("reset", false);
                Animator.SetBool("damagezone", false);
                Animator.SetBool("potentialzone", true);
                _animDisposable.Dispose();
            });
        }
        
        public virtual void LockTargetInDamageZone(Transform remoteSight)
        {
            _animDisposable.Dispose();

            // Unlike the potential-zone case, this always reparents and starts a new slide toward
            // the remote sight's centre.
            _transform.SetParent(remoteSight);
            _moveDisposable.Dispose();
            Move(_transform.localPosition, Time.deltaTime * 10f);
            currentPos = _transform.localPosition;
            _transform.SetParent(remoteSight, false);
            _compencatePos = true;
            
            // The damage-zone flags are applied four Update frames later and then only once the
            // object is active; any other state method disposing _animDisposable cancels either
            // stage.
            _animDisposable = Observable.TimerFrame(4, FrameCountType.Update).Subscribe(_ =>
            {
                _animDisposable.Dispose();
                var go = Animator.gameObject;
                _animDisposable = Observable.EveryUpdate().Where(v => go.activeInHierarchy).Subscribe(__ =>
                {
                    Animator.enabled = true;
                    Animator.SetBool("reset", false);
                    Animator.SetBool("potentialzone", false);
                    Animator.SetBool("damagezone", true);
                    _animDisposable.Dispose();
                });
            });
        }

        private void LateUpdate()
        {
            // Runs after the Animator has written its pose for the frame, so the eased position
            // wins over any animated position.
            if(_compencatePos) 
                _transform.localPosition = currentPos;
        }

        public void ResetPosition()
        {
            // Turns compensation off so LateUpdate stops writing, and snaps the sight home with no
            // slide.
            _compencatePos = false;
            _moveDisposable.Dispose();
            _animDisposable.Dispose();
            _transform.SetParent(_initialParent, false);
            _transform.localPosition = Vector3.zero;
            currentPos = Vector3.zero;
            _transform.localRotation = Quaternion.identity;
        }
        
        public virtual void Reset()
        {
            // Compensation stays on while the reset animation starts, holding the sight at
            // currentPos; one Update frame after the flags are set, the Animator is disabled and a
            // new slide starts from whatever local position it left.
            _compencatePos = true;
            _moveDisposable.Dispose();
            _animDisposable.Dispose();
            
            var go = Animator.gameObject;
            _animDisposable = Observable.EveryUpdate().Where(v => go.activeInHierarchy).Subscribe(_wd =>
            {
                Animator.enabled = true;
                Animator.SetBool("reset", true);
                Animator.SetBool("potentialzone", false);
                Animator.SetBool("damagezone", false);
                Animator.ResetTrigger("damage");
                _animDisposable.Dispose();
                
                _animDisposable = Observable.TimerFrame(1, FrameCountType.Update).Subscribe(_ =>
                {
                    Animator.enabled = false;
                    Move(_transform.localPosition, Time.deltaTime * 10f);
                    currentPos = _transform.localPosition;
                    _animDisposable.Dispose();
                });
            });
        }
        
        public virtual void Destroy()
        {
            _moveDisposable.Dispose();
            _animDisposable.Dispose();
        }
    }
}
