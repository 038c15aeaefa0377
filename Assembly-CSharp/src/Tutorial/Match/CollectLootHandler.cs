/*
 * Runs a tutorial step that leads the player through the level's loot one piece at a time. When
 * the local player respawns in a tutorial game, every in-use loot item is sorted nearest first,
 * hidden, and its type recorded by index. Show reveals a coin under the arrow. Each removal of a
 * recorded item then reveals another coin, or the Gold-type crystal once two loot objects remain.
 * When one is left, the pickup callback is unsubscribed, the arrow is hidden and the successor is
 * shown. Init and Dispose attach and detach the three event handlers.
 */
using System.Collections.Generic;
using QuaneRel.Events.Game;
using QuaneRel.InGame.Lootable;
using Match.TextCallbacks.Loot;
using Ninject;
using SlimMathExtensions;
using Tutorial.Menu;
using UnityClient;
using UnityClient.Common;
using UnityClient.GameMatch.Loot;
using UnityEngine;

namespace Tutorial.Match
{
    public class CollectLootHandler : TutorialHandler
    {
        private readonly INetworkManager _networkManager;
        private readonly LootManager _lootManager;
        /// <summary>
        /// Counts spawns minus removals seen since Init; it starts at zero, so loot spawned before
        /// Init is not counted.
        /// </summary>
        private int _lootCount;
        
        /// <summary>
        /// Maps a loot index to its type. It is filled on respawn and emptied as items are removed;
        /// removals of unrecorded indexes only change the count.
        /// </summary>
        private Dictionary<int, LootableObjectType> _types = new Dictionary<int, LootableObjectType>();
        
        [Inject]
        public TutorialContext TutorialContext { get; set; }

        public CollectLootHandler(INetworkManager networkManager, LootManager lootManager)
        {
            _networkManager = networkManager;
            _lootManager = lootManager;
        }

        public void Init()
        {
            _networkManager.Client.GameService.CurrentGame.OnLootableObjectSpawned += OnLootSpawned;
            _networkManager.Client.GameService.CurrentGame.OnLootableObjectRemoved += OnLootRemoved;
            _networkManager.Client.GameService.CurrentGame.LocalPlayer.OnRespawned += LocalPlayerOnRespawned;

        }

        private void LocalPlayerOnRespawned(QuaneRel.Client.QuaneRelRoomActor.RespawnedEventArgs e)
        {
            // Only tutorial games hide and record loot; other modes leave it untouched.
            if (_networkManager.Client.GameService.CurrentGame.GameType == QuaneRel.InGame.GameMode.Tutorial)
            {
                var loots = _lootManager.Pool.InUse;
                // Sorts nearest first by squared distance from the respawn point, using
                // LootComparer.
                loots.Sort(new LootComparer(e.Transform.Position.ToUnityVector3()));
                foreach (var lootItem in loots)
                {
                    SimpleLogger.Logger.Log("loot index = " + lootItem.Index +", type " + lootItem.Type + ", pos " + lootItem.Position);

                    lootItem.Visible = false;
                    // An index already recorded, for example after a second respawn before
                    // those items are removed, takes the current type.
                    _types[lootItem.Index] = lootItem.Type;
                }
            }
        }
        
        [Inject]
        public ExecutionFiber Fiber { get; set; }
        
        [Inject]
        public TipArrow Arrow { get; set; }
        
        [Inject] 
        public LootPickupCallback LootPickupCallback { get; set; }

        private void OnLootSpawned(LootableObjectSpawnedEvent e)
        {
           _lootCount++;
        }

        private void OnLootRemoved(LootableObjectRemovedEvent e)
        {
            // Worked case with five recorded items spawned: three coin removals take the count to
            // 4, 3 and 2, revealing a coin, a coin, then the crystal tip and crystal. Removing the
            // crystal gives 1, which ends the step.
            _lootCount--;
           if (_types.TryGetValue(e.ObjectIndex, out var lootType))
           {
               switch (lootType)
               {
                   case LootableObjectType.Coin:
                   {
                       if (_lootCount > 2)
                       {
                           ShowLoot(LootableObjectType.Coin);
                       }
                       else if (_lootCount == 2)
                       {
                           TutorialContext.ShowCollectCrystalTip();
                           ShowLoot(LootableObjectType.Gold);
                       }
                       break;
                   }
                   case LootableObjectType.Gold:
                   {
                       TutorialContext.ShowCollectCrystalTip();
                       ShowLoot(LootableObjectType.Gold);
                       
                       break;
                   }
               }     
               
               _types.Remove(e.ObjectIndex);
               
               // Checked only for recorded items and after the switch, so Arrow.Hide here
               // overrides any arrow ShowLoot just placed.
               if (_lootCount == 1)
               {
                   LootPickupCallback.Unsubscribe();                   
                   Arrow.Hide();
                   if (Successor != null)
                       Successor.Show();
               }
               
           }     
        }

        public override void Show()
        {
            TutorialContext.ShowCollectCoinTip();
            ShowLoot(LootableObjectType.Coin);
        }

        private void ShowLoot(LootableObjectType type)
        {
            // Picks the first in-use item of that type in list order; the arrow is placed 0.75
            // units above it.
            var loot = _lootManager.Pool.InUse.Find(l => l.Type == type);

            if (loot != null)
            {
                loot.Visible = true;
                Arrow.Show(loot.Position + Vector3.up * 0.75f, false);
            }
            else
            {
                Arrow.Hide();
            }
        }

        public class LootComparer : IComparer<Loot>
        {
            private readonly Vector3 _heroPosition;

            public LootComparer(Vector3 heroPosition)
            {
                _heroPosition = heroPosition;
            }

            /// <summary>
            /// Orders by squared distance to the hero, nearer first. Equal distances compare as 0,
            /// and List.Sort is unstable, so their relative order is unspecified.
            /// </summary>
            public int Compare(Loot x, Loot y)
            {
                if ((x.Position - _heroPosition).sqrMagnitude < (y.Position - _heroPosition).sqrMagnitude)
                {
                    return -1;
                }
                
                return (x.Position - _heroPosition).sqrMagnitude > (y.Position - _heroPosition).sqrMagnitude ? 1 : 0;
            }
        }

        /// <summary>
        /// Mirrors Init; the handlers only come off if CurrentGame and LocalPlayer are still the
        /// objects Init attached to.
        /// </summary>
        public override void Dispose()
        {
            _networkManager.Client.GameService.CurrentGame.OnLootableObjectSpawned -= OnLootSpawned;
            _networkManager.Client.GameService.CurrentGame.OnLootableObjectRemoved -= OnLootRemoved;
            _networkManager.Client.GameService.CurrentGame.LocalPlayer.OnRespawned -= LocalPlayerOnRespawned;
        }
    }
}
