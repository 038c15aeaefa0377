/*
 * Drives a hero model shown in the menu. It wraps the instantiated prefab's transform and
 * animator, plays demo, show-up, level-up and armor animations through animator triggers and
 * bools, tints or hides its skinned renderers, and reports when an armor animation ends. Taps
 * arrive through ObserveCamera's OnPointClick and are raycast into the scene; they start the demo
 * animation only when the hit collider sits on the hero's root. Armor playback keeps the current
 * armor and a subscription to the animator state machine that ends it. Destroy detaches the camera
 * handler before removing the object.
 */
using System;
using QuaneRel.InGame;
using SlimMathExtensions;
using SimpleLogger;
using UniRx.Triggers;
using Uniject;
using Uniject.Impl;
using UnityClient.Common;
using UnityClient.Heroes;
using UnityClient.Heroes.AnimatorListeners;
using UnityClient.Store.Armors;
using UnityEngine;
using UniRx;

namespace QuaneRel.Heroes.Idle.Views
{
    public class BaseIdleView : IIdleHeroView
    {
        private readonly ITransform                       _transform;
        private readonly IAnimator                        _animator;
        private readonly UnityGameObject                  _knight;
        private readonly SkinnedMeshRenderer[]            _renderers;
        protected        SkinnedMeshRenderer              _body;
        protected        SkinnedMeshRenderer              _elements;
        protected        AudioSource                      _source;
        private readonly HeroIdleMenuStateMachine         _stateMachine;
        private const    string                           IDLE_MENU_TAG = "idleinmenu";
        /// <summary>
        /// Starts as a no-op delegate, so it can be invoked without a null check whether or not
        /// anything subscribed.
        /// </summary>
        private          Action<Armor>                    OnArmorAnimationFinishedHandler = armor => { };
        private          Armor                            _currentArmor;
        /// <summary>
        /// Disposable.Empty marks that no armor-finish subscription is live; StopArmorAnimation
        /// compares against it.
        /// </summary>
        private          IDisposable                      _armorAnimationFinishDsiposable = Disposable.Empty;
        public event Action<Armor> OnArmorAnimationFinished
        {
            add => OnArmorAnimationFinishedHandler += value;
            remove => OnArmorAnimationFinishedHandler -= value;
        }

        public BaseIdleView(TestableGameObject knight)
        {
            // The cast requires the injected object to be a UnityGameObject and throws otherwise.
            this._knight = (UnityGameObject) knight;
            _knight.AddAnimatorEventListener<IdleHeroAnimatorListener>(this);
            SimpleLogger.Logger.Log("obj name = " + _knight.obj.name);
            _renderers = this._knight.obj.GetComponentsInChildren<SkinnedMeshRenderer>();
           
            // Body and elements are read from the root's first two children, so the prefab needs
            // at least two children; GetComponent returns null when a child has no
            // SkinnedMeshRenderer.
            _body = this._knight.obj.transform.GetChild(0).GetComponent<SkinnedMeshRenderer>();
            
            _elements = this._knight.obj.transform.GetChild(1).GetComponent<SkinnedMeshRenderer>();
            SimpleLogger.Logger.Log("_renderers count = " + _renderers.Length);
            _transform = new UnityTransform(this._knight.obj);
            _animator  = new UnityAnimator(this._knight.obj);
            var stateMachineBehaviours = _animator.GetBehaviours();
            // Only the first state machine behaviour is checked; if it is missing or of another
            // type, _stateMachine stays null and armor animations are never ended automatically.
            if (stateMachineBehaviours.Length > 0)
            {
                _stateMachine = stateMachineBehaviours[0] as HeroIdleMenuStateMachine;
            }
            // Removed again in Destroy; until then the camera keeps this view reachable through
            // the handler.
            ObserveCamera.singleton.OnPointClick += OnMouseDown;
            // Added at the end of the base constructor, so derived constructors already see a
            // non-null _source when they register their armory sounds on it.
            _source = _knight.obj.AddComponent<AudioSource>();
        }

        public void SetParent(ITransform parent)
        {
            _transform.Parent        = parent;
            // Zeroing the local pose places the model at the new parent's origin with the parent's
            // rotation.
            this._transform.LocalPosition = Vector3.zero;
            this._transform.LocalRotation = Quaternion.identity;
        }

        public TransformData TransformData
        {
            // Moves the parent rather than the model, so SetParent must have run first or Parent
            // is null.
            set
            {
                _transform.Parent.Position = value.Position.ToUnityVector3();
                _transform.Parent.Rotation = value.Rotation.ToUnityQuaternion();
            }
        }

        /// <summary>
        /// Ignores the click event itself and raycasts every current touch instead; with no active
        /// touches nothing happens.
        /// </summary>
        void OnMouseDown()
        {
            for (int i = 0; i < Input.touches.Length; i++)
            {
                ClickOnHero(Input.touches[i].position);
            }
        }

        private void ClickOnHero(Vector3 position)
        {
            var ray = Camera.main.ScreenPointToRay(position);

            RaycastHit hit;

            if (UnityEngine.Physics.Raycast(ray, out hit))
            {
                // The comparison uses the hero's root transform, so a collider on a child object
                // never counts as a hit on the hero.
                if (hit.collider.transform.GetInstanceID() == _knight.transform.ToUnityTransform().GetInstanceID())
                {
                    PlayDemoAnimation();
                }
            }

        }

        /// <summary>
        /// Looks only at animator layer 0 and whether its current state carries the idleinmenu tag.
        /// </summary>
        public bool Interactable => _animator.GetCurrentAnimatorStateInfo(0).IsTag(IDLE_MENU_TAG);

        public virtual void PlayDemoAnimation()
        {
            // Outside the idle-in-menu state the trigger is reset instead of set, so a tap made
            // mid-animation is not left pending to fire later.
            if(Interactable)
                _animator.SetTrigger("demo");
            else
                _animator.ResetTrigger("demo");
        }

        public Armor CurrentArmor => _currentArmor;

        public virtual void PlayArmorAnimation(Armor armor)
        {
            // Switching armor clears the previous armor's bool and plays the cloth sound; the
            // first armor shown plays without it.
            if (_currentArmor != null)
            {
                _animator.SetBool(GetParameterByArmor(_currentArmor), false);
                AudioManager.Instance.PlayUISound(MenuSound.UI.ClothUpgrade);
            }
            _animator.SetBool(GetParameterByArmor(armor),true);
            // The next state entered on that behaviour calls StopArmorAnimation, which ends this
            // armor's pose.
            if(_stateMachine != null)
               _armorAnimationFinishDsiposable = _stateMachine.OnStateEnterAsObservable().Subscribe(_ => StopArmorAnimation());
            _currentArmor = armor;
        }

        public virtual void StopArmorAnimation()
        {
            // Acts only while a finish subscription is live, so the finished event fires once per
            // armor animation; _currentArmor stays set and CurrentArmor keeps returning it.
            if (_currentArmor != null && _armorAnimationFinishDsiposable != Disposable.Empty)
            {
                _armorAnimationFinishDsiposable.Dispose();
                _armorAnimationFinishDsiposable = Disposable.Empty;
                _animator.SetBool(GetParameterByArmor(_currentArmor), false);
                OnArmorAnimationFinishedHandler(_currentArmor);
            }
        }

        protected bool CheckSoundName(Type t, string soundName)
        {
            // Enum.IsDefined with a string matches a member name exactly and case-sensitively.
            bool result = Enum.IsDefined(t,soundName);
            if (!result)
                SimpleLogger.Logger.Log($"{soundName} is not defined in {t}");
            return result;
        }
        private string GetParameterByArmor(Armor armor)
        {
            // For example, a Title of "Gold" yields the animator parameter idle_gold.
            return "idle_" + armor.Title.ToLower();
        }

        public void SetColor(Color32 color)
        {
            foreach (var renderer in _renderers)
            {
                // Renderer.material gives each renderer its own material instance, so the tint
                // leaves the shared asset unchanged.
                renderer.material.color = color;
            }
            SimpleLogger.Logger.Log($"Set color {color}");
        }
        public void SetColor(Color color)
        {
            foreach (var renderer in _renderers)
            {
                renderer.material.color = color;
            }
            SimpleLogger.Logger.Log($"Set color {color}");
        }
        public void SetPreset(int id, string className)
        {
            SimpleLogger.Logger.Log("preset = " + id);
        }

        public void PlayShowUpAnimation()
        {
            _animator.SetTrigger("showup");
        }

        public virtual void PlayLevelUpAnimation()
        {
            _animator.SetTrigger("levelup");
        }

        public bool Visible
        {
            // The getter reads only the body renderer, while the setter toggles every renderer.
            get { return _body.enabled; }
            set
            {
                foreach (var renderer in _renderers)
                    renderer.enabled = value;
            }
        }

        public virtual void Destroy()
        {
            // Detaches the tap handler before the game object is destroyed, so later clicks no
            // longer reach this view.
            ObserveCamera.singleton.OnPointClick -= OnMouseDown;
            _knight.Destroy();
        }
    }
}
