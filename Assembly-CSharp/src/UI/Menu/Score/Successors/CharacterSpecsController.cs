/*
 * Replays the attack, armor and health spec growth without level-up animations or a reward popup.
 * SetData gives each handler the stock from before the match and the current cap it counts up to.
 * It then links the handlers to a SpecSuccessor, which hides the panel and invokes the success
 * callback after a delay of 1000. Start shows the panel and starts the attack handler, and Update
 * forwards each frame to all three handlers.
 */
using JetBrains.Annotations;
using Ninject;
using SimpleLogger;
using UniRx;
using UnityClient;
using UnityClient.Common;
using UnityEngine;
using System;
using QuaneRel.Common.GameBalance;

namespace UI.Menu.Score.Successors
{
    public class CharacterSpecsController : LevelUpController
    {
        [Inject] public SpecContextCharacterUpHandler AttackHandler { get; set; }
        [Inject] public SpecContextCharacterUpHandler ArmorHandler { get; set; }
        [Inject] public SpecContextCharacterUpHandler HealthHandler { get; set; }
        [Inject] public ScoreFiber Fiber { get; set; }

        private readonly INetworkManager _networkManager;

        public CharacterSpecsController(INetworkManager networkManager)
        {
            _networkManager = networkManager;
        }

        /// <summary>
        /// Unlike the base class, this passes the success callback to SpecSuccessor instead of
        /// storing it, so the callback runs when SpecSuccessor starts.
        /// </summary>
        public override void SetData(int oldLevel, int newLevel,
                                     Action success = null)
        {
            base.SetData(oldLevel, newLevel, null);
            // The balance is looked up by class id, and maxCurrentCap is the target each handler
            // counts up to.
            CharacterClassBalance characterClassBalance =
                _networkManager.Client.Balance.Player.Class(_networkManager.Client.User.DbEntity.SelectedCharacter
                                                                          .PublicInfo.ClassId);
            StockV maxCurrentCap =
                characterClassBalance.GetCharacterMaxStock(_networkManager.Client.User,
                                       _networkManager.Client.User.DbEntity.SelectedCharacter,
                                       _networkManager.Client.ServerUtcNow, false);

            StockV maxCapBeforeMatch = ScoreContext.MaxCapBeforeMatch;

            StockV previousStock = ScoreContext.CharacterStockBeforeMatch;

            Logger.Log("previousStock = " + previousStock);
            Logger.Log("maxCurrentCap = " + maxCurrentCap);
            // The starting values come from the stock saved in ScoreContext before the match, so
            // each value grows from its old amount to the new cap.
            AttackHandler.SetData(CharacterLevelUpPanel.CurrentStock.AttackSpecContext, previousStock.Attack,
                                  maxCapBeforeMatch.Attack, maxCurrentCap.Attack);
            ArmorHandler.SetData(CharacterLevelUpPanel.CurrentStock.ArmorSpecContext, previousStock.Armor,
                                 maxCapBeforeMatch.Armor, maxCurrentCap.Armor);
            HealthHandler.SetData(CharacterLevelUpPanel.CurrentStock.HitPointsSpecContext, previousStock.InitialHitPoints,
                                  maxCapBeforeMatch.InitialHitPoints, maxCurrentCap.InitialHitPoints);

            AttackHandler.Successor = ArmorHandler;
            ArmorHandler.Successor = HealthHandler;
            // SpecSuccessor is the last link and owns the success callback.
            HealthHandler.Successor = new SpecSuccessor(this, Fiber, success);
        }

        private class SpecSuccessor : ISuccessor
        {
            private readonly CharacterSpecsController _characterSpecsController;
            private readonly ScoreFiber _fiber;
            private readonly Action _success;

            public SpecSuccessor(CharacterSpecsController characterSpecsController, ScoreFiber fiber, Action success)
            {
                _characterSpecsController = characterSpecsController;
                _fiber = fiber;
                _success = success;
            }

            public void Start()
            {
                // After the delay the panel is hidden and the callback is invoked. A null callback
                // only hides the panel.
                MenuViewModel.Instance.Schedule(() =>
                {
                    _characterSpecsController.CharacterLevelUpPanel.Visible = false;   
                    if (_success != null)
                    {
                        _success();
                    }
                }, 1000);
            }
            public void Update()
            {
            }

            public ISuccessor Successor { get; set; }
        }

        protected override int Reward
        {
            get { return _networkManager.Client.StaticData.GoldPerClassLevel; }
        }

        [Inject] public CharacterSpecsPanel CharacterLevelUpPanel { get; set; }


        /// <summary>
        /// ShowSpecs sets VisibleReward from the panel's Reward, which this controller never
        /// assigns, so the reward area shows only if that value is already positive.
        /// </summary>
        public override void Start()
        {
            Logger.Log();
            CharacterLevelUpPanel.ShowSpecs(OldLevel, NewLevel);
            AttackHandler.Start();
        }


        /// <summary>
        /// The count-up runs on each handler's own EveryUpdate subscriptions, separately from these
        /// Update calls.
        /// </summary>
        public override void Update()
        {
            AttackHandler.Update();
            ArmorHandler.Update();
            HealthHandler.Update();
        }
    }
}
