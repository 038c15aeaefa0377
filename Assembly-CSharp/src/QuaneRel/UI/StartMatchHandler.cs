/*
 * Gates the start of a match on the player's balances, then runs the start sequence. Fight checks
 * potions, coins and gold against the given cost in that order and opens a refill or purchase
 * popup for the first shortfall. Only when all three pass does it raise OnFight, update the header
 * and audio, pick the level and play the fight animation. The loading scene launches when the
 * animator leaves the fight-over state. The handler is its own ICommand: Do reruns Fight with the
 * last cost, so the same checks run again.
 */
using System;
using UnityClient;
using UnityClient.Common;
using Ninject;
using QuaneRel.InGame;
using Abilities.Menu;
using UniRx;

namespace QuaneRel.UI
{
    public class StartMatchHandler : ICommand
    {
        private readonly INetworkManager _networkManager;
        [Inject]
        public HeaderContext Header { get; set; }
        [Inject]
        public AbilityLibrary AbilityLibrary { get; set; }
        [Inject]
        public MatchSelectorContext MatchSelectorContext { get; set; }
        [Inject]
        public RefillPotionPopup RefillPotionPopup { get; set; }
        [Inject]
        public FrictionlessPurchasePopup FrictionlessPurchasePopup { get; set; }

        public event Action OnFight;

        /// <summary>
        /// Cost from the last Fight call, kept for Do.
        /// </summary>
        private PriceEntity _totalCost;

        public StartMatchHandler(INetworkManager networkManager)
        {
            _networkManager = networkManager;            
        }

        /// <summary>
        /// In tutorial mode the potion check is skipped and the second tutorial map is forced.
        /// </summary>
        public bool IsTutorial { get; set; }

        public void Fight(PriceEntity totalCost)
        {
            _totalCost = totalCost;

            // The potion count is read against server time, via ServerUtcNow.
            if (!IsTutorial && _networkManager.Client.User.DbEntity.GetPotions(_networkManager.Client.ServerUtcNow) < totalCost.PotionPrice)
            {
                SimpleLogger.Logger.Log("RefillPotionPopup.Show");
                RefillPotionPopup.Show();
            }
            else if (_networkManager.Client.User.DbEntity.Coins < totalCost.CoinPrice)
            {
                SimpleLogger.Logger.Log("FrictionlessPurchasePopup.Show. Not enough coins");
                FrictionlessPurchasePopup.Show(Language.Get("ENTRY_COST_COINS", "localization"), Language.Get("ENTRY_COST_COINS_DESC", "localization"), this,
                    Currency.Coin, totalCost.CoinPrice);
            }
            else if (_networkManager.Client.User.DbEntity.Gold < totalCost.CrystalPrice)
            {
                SimpleLogger.Logger.Log("FrictionlessPurchasePopup.Show. Not enough crystals");
                // Gold is compared against CrystalPrice.
                FrictionlessPurchasePopup.Show(Language.Get("ENTRY_COST_GOLD", "localization"), Language.Get("ENTRY_COST_GOLD_DESC", "localization"), this,
                    Currency.Gold, totalCost.CrystalPrice);
            }
            else
            {
                //execute event
                if (OnFight != null)
                    OnFight();

                AudioManager.Instance.PlayUISound(MenuSound.UI.ClickFight, SoundPriority.High);
                AudioManager.Instance.StopPlayAmbSound();
                AudioManager.Instance.StopPlayBackGroundMusic();
                // Header touch is turned off and the spent amounts are shown before the transition
                // starts.
                Header.TouchEnabled = false;
                Header.ShowCounters(totalCost.PotionPrice, totalCost.CoinPrice, totalCost.CrystalPrice);
                MatchSelectorContext.PlayPressed();

                if (IsTutorial)
                {
                    MapManager.Instance.Current = MapManager.Instance.GetSecondTutorialMap();
                }

                // Read after the tutorial override, so in a tutorial the forced map's level is the
                // one loaded.
                LevelLoader.LevelForLoad = MapManager.Instance.Current.Level;

                FuseboxxManager.Instance.EventHadnler.RegisterMapEvent(MapManager.Instance.Current);


                var behaviour = AbilityLibrary.Animator.GetBehaviour<AbilityFightOverStateMachine>();
                // Subscribed before the trigger is set so the state exit that follows is observed;
                // each such exit launches the loading scene.
                behaviour.OnStateExitAsObservable().Subscribe(delegate (UniRx.Triggers.ObservableStateMachineTrigger.OnStateInfo data) {

                    MenuViewModel.Instance.LaunchLoadingScene();
                    
                });
                AbilityLibrary.Animator.SetTrigger("fight.in");

                
            }
        }


        public void Do()
        {   
            // Goes back through every check rather than starting directly, so a balance that is
            // still short opens the next popup.
            Fight(_totalCost);
        }
    }
}
