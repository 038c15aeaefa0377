/*
 * Mirrors server-side loot on the client. Once a match start is requested, it listens to the
 * current game's spawn and removal events. For each spawn it takes a loot object from Pool, and on
 * removal it hands the object back to Pool by index. Pool must be assigned before those events
 * arrive; while it is null, events are only logged. Dispose detaches both handlers, but only while
 * a current game still exists.
 */
using ExitGames.Client.Photon.LoadBalancing;
using QuaneRel.Client;
using static QuaneRel.Client.GameService;
using QuaneRel.Events.Game;
using QuaneRel.InGame;
using QuaneRel.Pools;
using QuaneRel.Utils;
using Lite.Events;
using System;
using SimpleLogger;
using SlimMathExtensions;
using UnityEngine;

namespace UnityClient.GameMatch.Loot
{
    public class LootManager
    {
        private readonly INetworkManager _networkManager;

        public LootManager(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        public void OnGameStartRequested(OnGameStartRequestedArgs args)
        {
            Logger.Log("Loot manager: match started");
            // Each call attaches another pair of handlers, so calling this twice without Dispose
            // makes every event run twice.
            _networkManager.Client.GameService.CurrentGame.OnLootableObjectSpawned += spawnLootableObject;
            _networkManager.Client.GameService.CurrentGame.OnLootableObjectRemoved += removeLootableObjectRemoved;
        }

        public LootPool Pool { get; set; }

        void spawnLootableObject(LootableObjectSpawnedEvent e)
        {
            if (Pool == null)
            {
                Logger.Log("Pull = null");
                return;
            }
            // GetByType returns null when no free object of that type is left; the event is then
            // logged and dropped, with no retry.
            global::Loot loot = Pool.GetByType(e.TypeCasted);
            if (loot != null)
            {
                // The server index is stored on the object so the removal handler can later find
                // it through ReleaseByIndex.
                loot.Index = e.ObjectIndex;
                loot.Position = e.Position.ToUnityVector3();
                Logger.Log("Spawn loot " + e.ObjectIndex + ", type = " + e.TypeCasted + ", position = " + e.Position);
            }
            else
            {
                Logger.Log("There is no available item, type = " + e.TypeCasted);
            }
        }

        void removeLootableObjectRemoved(LootableObjectRemovedEvent e)
        {
            if (Pool == null)
            {
                Logger.Log("Pull = null");
                return;
            }
            Pool.ReleaseByIndex(e.ObjectIndex);
            Logger.Log("Remove loot " + e.ObjectIndex + ", Actor id = " + e.ActorNr);
        }

        public void Dispose()
        {
            if (_networkManager.Client.GameService.CurrentGame != null)
            {
                _networkManager.Client.GameService.CurrentGame.OnLootableObjectSpawned -= spawnLootableObject;
                _networkManager.Client.GameService.CurrentGame.OnLootableObjectRemoved -= removeLootableObjectRemoved;
            }
        }
    }
}
