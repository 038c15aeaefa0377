/*
 * Pools the projectile objects used for regular attacks, built on UnityBasePool and starting with
 * the ThrowableObject components under this object. AddThrowablesByType creates copies from a
 * per-type prefab in a Resources folder and adds them to Available. The two getters take only from
 * Available, matching either by type or by a GameObject name built from an ability name. They
 * return null instead of creating more. Release hands objects back to the base pool, and OnDestroy
 * calls HandleRelease on every object still in use.
 */
#region Using Directives

using System.Collections.Generic;
using QuaneRel.Heroes.Shoot;
using Ninject;
using UnityClient.AbilitySystem.Abilities;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.PoolManager;
using UnityEngine;

#endregion

namespace QuaneRel.Pools
{
    public class ThrowablePool : UnityBasePool<ThrowableObject>, IThrowablePool, IInitializable
    {
        public ThrowablePool()
            : base()
        {
        }

        #region Methods: Protected

        protected override List<ThrowableObject> InitAavailableObjects()
        {
            return new List<ThrowableObject>(transform.GetComponentsInChildren<ThrowableObject>());
        }

        #endregion

        #region IThrowablePool implementation

        public void AddThrowablesByType(ThrowableObjectType type, int count)
        {
            // None has no prefab, so nothing is added.
            if (type == ThrowableObjectType.None)
            {
                return;
            }

            // The prefab is loaded again on each pass; a null result stops the loop, so a type
            // missing from the switch adds nothing.
            for (int i = 0; i < count; i++)
            {
                var originalPrefab = LoadPrefabByType(type);
                if (originalPrefab == null)
                {
                    return;
                }

                var p = (ThrowableObject)Object.Instantiate(originalPrefab);
                if (p != null)
                {
                    p.SetInitialParent(transform);
                    // Created objects go into Available, not InUse, so they wait for a later
                    // GetByType.
                    Available.Add(p);
                }
            }
        }

        public IRegularThrowable GetByType(ThrowableObjectType type)
        {
            // Unlike LootPool.GetByType this never instantiates; when no available object has the
            // type it returns null.
            var p = Available.Find(t => t.Type == type);

            if (p != null)
            {
                InUse.Add(p);
                Available.Remove(p);
                p.HandleGet();
                return p;
            }

            return null;
        }

        public IRegularThrowable GetByShootingAbilityName(TargetShootingAbility shootingAbility)
        {
            // Compares the GameObject name exactly and case-sensitively with throw_ plus the
            // lowercased ability name: an ability named Fireball matches only an object named
            // throw_fireball.
            var p = Available.Find(t => t.name.Equals("throw_" + shootingAbility.Name.ToLower()));

            if (p != null)
            {
                InUse.Add(p);
                Available.Remove(p);
                p.HandleGet();
                return p;
            }

            return null;
        }

        public bool Release(IRegularThrowable throwable)
        {
            SimpleLogger.Logger.Log<ThrowablePool>("Release throwable, type = " + throwable.Type);
            // The cast requires the argument to be a ThrowableObject; the result is true whatever
            // the base pool does.
            base.Release((ThrowableObject)throwable);
            return true;
        }

        #endregion

        private ThrowableObject LoadPrefabByType(ThrowableObjectType type)
        {
            if (type == ThrowableObjectType.None)
            {
                return null;
            }

            string path = string.Empty;
            switch (type)
            {
                case ThrowableObjectType.Arrow:
                    path = "Regular_Archer_arrow";
                    break;
                case ThrowableObjectType.Ball:
                    path = "ball";
                    break;
                case ThrowableObjectType.Bolt:
                    path = "Regular_Arrow_Hunter";
                    break;
                case ThrowableObjectType.MageRegular:
                    path = "MageRegular";
                    break;
                case ThrowableObjectType.PriestRegular:
                    path = "PriestRegular";
                    break;
            }

            // All regular-attack prefabs share one folder under Resources; types not in the switch
            // give null.
            return string.IsNullOrEmpty(path) ? null : Resources.Load<ThrowableObject>("GameEntities/FX/FX_regular_attacks/" + path);
        }

        private void OnDestroy()
        {
            // Only objects still in use get HandleRelease when the pool is destroyed; available
            // ones are left as they are.
            foreach (var pooledObject in InUse)
            {
                pooledObject.HandleRelease();
            }
        }
    }
}
