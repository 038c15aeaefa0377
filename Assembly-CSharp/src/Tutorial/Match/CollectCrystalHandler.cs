/*
 * Runs the tutorial step that reveals one crystal and advances when loot is picked up; the crystal
 * is taken from the loot pool as a Gold-type item. Init attaches to the current game's loot events
 * and hides the crystal. Show puts up the crystal tip and reveals it, and any removal shows the
 * successor. The spawn handler is empty, and Dispose detaches both handlers.
 */
using QuaneRel.Events.Game;
using QuaneRel.InGame.Lootable;
using Ninject;
using Tutorial.Menu;
using UnityClient;
using UnityClient.GameMatch.Loot;

namespace Tutorial.Match
{
    public class CollectCrystalHandler : TutorialHandler
    {
        private readonly INetworkManager _networkManager;
        private Loot _crystal;
        private readonly LootManager _lootManager;

        public CollectCrystalHandler(INetworkManager networkManager, LootManager lootManager)
        {
            _networkManager = networkManager;
            _lootManager = lootManager;
        }

        public void Init()
        {
            _networkManager.Client.GameService.CurrentGame.OnLootableObjectSpawned += OnLootSpawned;
            _networkManager.Client.GameService.CurrentGame.OnLootableObjectRemoved += OnLootRemoved;
            
            // Show depends on this lookup finding an item; on a miss, only an error is logged.
            _crystal = _lootManager.Pool.GetByType(LootableObjectType.Gold);
            if (_crystal != null)
            {
                _crystal.Visible = false;                
            }
            else
            {
                UnityEngine.Debug.LogError("No coin");
            }
        }

        private void OnLootSpawned(LootableObjectSpawnedEvent e)
        {
        }

        private void OnLootRemoved(LootableObjectRemovedEvent e)
        {
            // Any removal while attached advances the step, not just the crystal's.
            if (Successor != null)
            {
                Successor.Show();
            }
        }
        
        [Inject]
        public TutorialContext TutorialContext { get; set; }

        public override void Show()
        {
            TutorialContext.ShowCollectCrystalTip();
            _crystal.Visible = true;
        }

        public override void Dispose()
        {
            _networkManager.Client.GameService.CurrentGame.OnLootableObjectSpawned -= OnLootSpawned;
            _networkManager.Client.GameService.CurrentGame.OnLootableObjectRemoved -= OnLootRemoved;
        }
    }
}
