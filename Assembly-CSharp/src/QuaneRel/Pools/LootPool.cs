/*
 * Hands out Loot objects from a pool built on UnityBasePool, starting with the Loot components
 * found under this object. GetByType reuses an available item of the requested type; if none is
 * available, it instantiates a prefab loaded from Resources for that type and parents it here.
 * Either way the item joins InUse and receives HandleGet. ReleaseByIndex finds an in-use item by
 * its Index and passes it to the base pool's Release.
 */
using System.Collections.Generic;
using QuaneRel.InGame.Lootable;
using UnityClient.PoolManager;
using UnityEngine;

namespace QuaneRel.Pools
{
    public class LootPool : UnityBasePool<Loot>
    {
        public LootPool() : base()
        {
        }
        
        /// <summary>
        /// The base pool calls this to fill Available; GetComponentsInChildren without the flag
        /// skips inactive objects, so only active loot under this object is collected.
        /// </summary>
        protected override List<Loot> InitAavailableObjects()
        {
            return new List<Loot>(GetComponentsInChildren<Loot>());
        }

        public Loot GetByType(LootableObjectType type)
        {
            SimpleLogger.Logger.Log("Get loot with type " + type);
            // Takes the first available item of this type; Find returns null when there is none,
            // which leads to creating a new one.
            Loot p = Available.Find(l => l.Type == type);

            if (p != null)
            {
                InUse.Add(p);
                Available.Remove(p);
                p.HandleGet();
                SimpleLogger.Logger.Log("Get poolable");
                return p;
            }

            // A newly created item goes straight into InUse and is never placed in Available here.
            var originalPrefab = LoadPrefabByType(type);
            p = (Loot)Object.Instantiate(originalPrefab);
            if (p != null)
            {
                p.SetInitialParent(transform);
                InUse.Add(p);
                p.HandleGet();
                return p;
            }

            SimpleLogger.Logger.Log<LootPool>(SimpleLogger.Logger.Level.Error, "Error when create prefab for loot type " + type);
            return null;
        }

        public bool ReleaseByIndex(int index)
        {
            SimpleLogger.Logger.Log("Release loot with index " + index);
            // Matches the first in-use item with this Index; false means nothing in use has it and
            // nothing was released.
            Loot p = InUse.Find(l => l.Index == index);

            if (p != null)
            {
                Release(p);
                return true;
            }

            return false;
        }


        /// <summary>
        /// Each type maps to a prefab named in the switch at the Resources root. A type not listed
        /// here gives an empty path, and null is returned.
        /// </summary>
        private Loot LoadPrefabByType(LootableObjectType type)
        {
            string path = string.Empty;
            switch (type)
            {
                case LootableObjectType.ArmorUp:
                    path = "ArmorUp";
                    break;
                case LootableObjectType.Dodge:
                    path = "DodgeUp";
                    break;
                case LootableObjectType.AttackUp:
                    path = "AttackUp";
                    break;
                case LootableObjectType.SpeedUp:
                    path = "SpeedUp";
                    break;
                case LootableObjectType.Coin:
                    path = "Coin";
                    break;
                case LootableObjectType.Gold:
                    // Several prefab names differ from the enum names: Gold loads Crystal, Dodge
                    // loads DodgeUp, EarthTrap loads Trap and ExperiencePoint loads Xp.
                    path = "Crystal";
                    break;
                case LootableObjectType.Drop:
                    path = "Drop";
                    break;
                case LootableObjectType.Life:
                    path = "Life";
                    break;
                case LootableObjectType.Potion:
                    path = "Potion";
                    break;
                case LootableObjectType.EarthTrap:
                    path = "Trap";
                    break;
                case LootableObjectType.ExperiencePoint:
                    path = "Xp";
                    break;
            }

            return string.IsNullOrEmpty(path) ? null : Resources.Load<Loot>(path);
        }
    }
}
