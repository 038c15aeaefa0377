/*
 * Keeps CollectedLoot objects in an available list and an in-use list and moves them between the
 * lists by loot type. GetByType hands out and starts the first free instance of a type, and
 * Release stops and returns the first in-use instance of that type.
 */
using System.Collections.Generic;
using QuaneRel.InGame.Lootable;
using SimpleLogger;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace Match.TextCallbacks
{
    public class LootPickupPool
    {
        private readonly List<CollectedLoot> _available = new List<CollectedLoot>();
        private readonly List<CollectedLoot> _inUse = new List<CollectedLoot>();

        public void Add(CollectedLoot loot)
        {
            _available.Add(loot);
        }

        public CollectedLoot GetByType(LootableObjectType type)
        {
            Logger.Log("Get loot with type " + type);

            var loot = _available.Find(l => l.Type == type);
            if (loot != null)
            {
                _inUse.Add(loot);
                _available.Remove(loot);
                loot.HandleGet();
                return loot;
            }
            
            Logger.Log(Logger.Level.Error, "There is no available items of type " + type);
            // The caller gets null when every instance of the type is in use or none was added.
            return null;
        }

        public void Release(LootableObjectType type)
        {
            Logger.Log("Release loot " + type);
            
            // Takes the first in-use loot of the type, not a particular instance, and does nothing
            // when none is in use.
            var loot = _inUse.Find(l => l.Type == type);
            if (loot != null)
            {
                loot.HandleRelease();
                _inUse.Remove(loot);
                _available.Add(loot);
            }
        }
    }
}
