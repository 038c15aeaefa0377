/*
 * Swaps the on-screen view of the idle hero whenever a hero is set. Each call tears down the
 * previous reveal subscription, view and appear effect, then resolves a new IIdleHeroView from the
 * Ninject kernel. The first call places the hero and raises OnHeroLoaded at once. Later calls hide
 * the hero, attach a class-specific appear effect, and reveal it after unused assets are unloaded
 * and a further 15 frames pass. Configure must run before SetHeroViewForIdleHero, which uses the
 * module.
 */
using System.Collections;
using Ninject;
using UnityClient.AbilitySystem;
using UnityEngine;
using UniRx;
using UnityEngine.SceneManagement;
using System;

namespace UnityClient.Heroes
{
    public class IdleHeroViewLoader
    {
        private IdleHeroViewModule _idleHeroViewModule;

        private IIdleHeroView _currentHeroView;

        /// <summary>
        /// Separates the very first hero placement, which has no effect or delay, from every later
        /// swap.
        /// </summary>
        private bool _firstStart = true;
        private readonly Vector3 _heroPosition = new Vector3(0f, 0f, 0f);
        private readonly Vector3 _heroRotation = new Vector3(0f, 0f, 0f);

        private UnityParticle _appearParticle;

        private IDisposable _revealSubscription;

        public event Action OnHeroLoaded;

        public void Configure(IdleHeroViewModule idleHeroViewModule)
        {
            _idleHeroViewModule = idleHeroViewModule;
        }

        public void SetHeroViewForIdleHero(IdleHero hero, IKernel kernel)
        {
            _idleHeroViewModule.SetClassId(hero.ClassId);
            
            // Cancels a reveal still waiting from an earlier call. Otherwise its callback could
            // show the old view or launch the old particle after both are destroyed.
            if (_revealSubscription != null)
            {
                _revealSubscription.Dispose();
                _revealSubscription = null;
            }

            if (_currentHeroView != null)
            {
                _currentHeroView.Destroy();
            }

            if (_appearParticle != null)
            {
                UnityEngine.Object.Destroy(_appearParticle.gameObject);
            }

            _currentHeroView = kernel.Get<IIdleHeroView>();

            hero.SetView(_currentHeroView);
            if (_firstStart)
            {
                hero.Transform.Rotation = Quaternion.Euler(_heroRotation);
                hero.Transform.Position = _heroPosition;
                _firstStart = false;

                if (OnHeroLoaded != null)
                    OnHeroLoaded();
            }
            else
            {
                // The effect prefab is chosen by class id, so ClassId 3 loads
                // "GameEntities/FX/FX_heroes_appear/hero_id_3_appear_vfx".
                string s = "GameEntities/FX/FX_heroes_appear/hero_id_" + hero.ClassId + "_appear_vfx";

                UnityEngine.Object effectPref = Resources.Load(s, typeof(GameObject));
                GameObject effect = (GameObject) UnityEngine.Object.Instantiate(effectPref);
                _appearParticle = effect.GetComponent<UnityParticle>();
                _appearParticle.CachedTr.SetParent(hero.Transform.ToUnityTransform());

                hero.Transform.Rotation = Quaternion.Euler(_heroRotation);
                hero.View.Visible = false;
                hero.Transform.Position = _heroPosition;

                Debug.LogError("Start UnloadUnusedAssets");
                // The coroutine runs until unloading is done, and that coroutine raises
                // OnHeroLoaded. DelayFrame(15) then holds the emission for 15 frames before the
                // hero is shown. So on later swaps, OnHeroLoaded fires before the hero becomes
                // visible.
                _revealSubscription = Observable.FromCoroutine(UnloadUnusedAssets).DelayFrame(15).Subscribe(_ =>
                {
                    hero.View.Visible = true;
                    _appearParticle.Launch();
                    hero.View.PlayShowUpAnimation();
                });
            }

            SimpleLogger.Logger.Log(hero.Name);
        }

        /// <summary>
        /// Yields one frame at a time until the unload finishes, then raises OnHeroLoaded.
        /// </summary>
        private IEnumerator UnloadUnusedAssets()
        {
            AsyncOperation asynch = Resources.UnloadUnusedAssets();

            while (!asynch.isDone)
            {
                yield return null;
            }
            Debug.LogError("UnloadUnusedAssets");

            if (OnHeroLoaded != null)
                OnHeroLoaded();
        }
    }
}
