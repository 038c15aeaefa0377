using QuaneRel.Client;
using QuaneRel.Events.Game;
using QuaneRel.InGame.Lootable;
using UniRx;
using UnityClient;
using UnityEngine;
using UnityEngine.UI;

namespace Match.TextCallbacks.Loot
{
    /// <summary>
    /// Plays the pickup effect and the gained amount for each loot the local player picks up in a
    /// match. Each effect is returned to its pool after EFFECT_FRAMES frames; the pool is filled
    /// anew from the battle's pickup pool object at each game start.
    /// </summary>
    public class LootPickupCallback
    {
        private const int EFFECT_FRAMES = 40;

        private readonly INetworkManager _networkManager;
        private readonly CompositeDisposable _disposables = new CompositeDisposable();
        private LootPickupPool _pool;
        private QuaneRelRoomLocalActor _localActor;

        public LootPickupCallback(INetworkManager networkManager)
        {
            _networkManager = networkManager;
            _networkManager.Client.GameService.OnGameStarted += OnGameStarted;
            _networkManager.Client.GameService.OnMatchFinished += Unsubscribe;
        }

        private void OnGameStarted()
        {
            Unsubscribe();
            _disposables.Clear();
            _pool = new LootPickupPool();
            foreach (var loot in BattleContainer.Instance.LootPickupPool.GetComponentsInChildren<CollectedLoot>())
            {
                _pool.Add(loot);
            }
            _localActor = _networkManager.Client.GameService.CurrentGame.LocalPlayer;
            _localActor.OnLootPickedUp += LocalActor_OnLootPickedUp;
        }

        /// <summary>
        /// Stops showing pickups until the next game starts.
        /// </summary>
        public void Unsubscribe()
        {
            if (_localActor != null)
            {
                _localActor.OnLootPickedUp -= LocalActor_OnLootPickedUp;
                _localActor = null;
            }
        }

        /// <summary>
        /// Shows the experience pickup that ends the tutorial match.
        /// </summary>
        public void ShowTutorialXp()
        {
            Show(LootableObjectType.ExperiencePoint, string.Empty);
        }

        private void LocalActor_OnLootPickedUp(LootPickedUpEvent e)
        {
            var amount = e.CoinsAdded + e.GoldAdded + e.XPAdded + e.HPAdded + e.PotionAdded;
            Show(e.TypeCasted, amount > 0 ? "+" + amount : string.Empty);
        }

        private void Show(LootableObjectType type, string text)
        {
            var loot = _pool != null ? _pool.GetByType(type) : null;
            if (loot == null)
            {
                return;
            }

            var label = CallbackTransformContainer.Instance.LootPickupCallbackText.GetComponentInChildren<Text>();
            if (label != null)
            {
                label.text = text;
            }

            Observable.TimerFrame(EFFECT_FRAMES).Subscribe(_ =>
            {
                _pool.Release(type);
                if (label != null)
                {
                    label.text = string.Empty;
                }
            }).AddTo(_disposables);
        }
    }
}
