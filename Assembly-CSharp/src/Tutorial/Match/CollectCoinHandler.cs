/*
 * Runs the tutorial step that reveals a single coin and advances when loot is picked up. Init
 * attaches to the current game's loot spawn and removal events and takes a coin from the loot
 * pool, hiding it. Show then puts up the coin tip and reveals that coin. Loot spawned meanwhile is
 * hidden, and any removal shows the successor. Dispose detaches the two loot handlers that Init
 * attached, so Init must come before Show and Dispose.
 */
using QuaneRel.Events.Game;
using QuaneRel.InGame.Lootable;
using Ninject;
using Tutorial.Menu;
using UnityClient;
using UnityClient.GameMatch.Loot;

namespace Tutorial.Match
{
    public class CollectCoinHandler : TutorialHandler
    {
        private Loot _coin;
        private readonly INetworkManager _networkManager;
        private readonly LootManager _lootManager;

        public CollectCoinHandler(INetworkManager networkManager, LootManager lootManager)
        {
            _networkManager = networkManager;
            _lootManager = lootManager;
        }

        public void Init()
        {
            _networkManager.Client.GameService.CurrentGame.OnLootableObjectSpawned += OnLootSpawned;
            _networkManager.Client.GameService.CurrentGame.OnLootableObjectRemoved += OnLootRemoved;

            _networkManager.Client.GameService.OnGameStartRequested += OnGameStartRequested;
            
            // Show needs this lookup to succeed, since it sets Visible on _coin without a check.
            _coin = _lootManager.Pool.GetByType(LootableObjectType.Coin);
            
            if (_coin != null)
            {
                _coin.Visible = false;                
            }
            else
            {
                UnityEngine.Debug.LogError("No coin");
            }
    
        }

        private void OnGameStartRequested(object sender, QuaneRel.Client.GameService.OnGameStartRequestedArgs args)
        {
          
        }

        [Inject]
        public TutorialContext TutorialContext { get; set; }

        private void OnLootSpawned(LootableObjectSpawnedEvent e)
        {
            // Matches by type only, so it hides the first in-use item of the spawned type, which
            // need not be the object just spawned.
            var loot = _lootManager.Pool.InUse.Find(l => l.Type == e.TypeCasted);
            if (loot != null)
            {
                loot.Visible = false;                
            }
        }

        private void OnLootRemoved(LootableObjectRemovedEvent e)
        {
            // Not filtered by object: every loot removal while attached shows the successor again.
            if (Successor != null)
            {
                Successor.Show();
            }
        }

        public override void Show()
        {
            TutorialContext.ShowCollectCoinTip();
            _coin.Visible = true;
        }

        public override void Dispose()
        {
            _networkManager.Client.GameService.CurrentGame.OnLootableObjectSpawned -= OnLootSpawned;
            _networkManager.Client.GameService.CurrentGame.OnLootableObjectRemoved -= OnLootRemoved;
        }
    }
}
