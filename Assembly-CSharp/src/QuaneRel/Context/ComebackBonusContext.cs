/*
 * Offers the comeback bonus through a dialog at most once per day per nickname, collects it from
 * the server and shows what was granted. TryComeBackBonus checks the conditions, shows the dialog
 * and records the day in PlayerPrefs. The dialog callback sends the collect request and, on
 * success, fills and opens the collected popup. Header.ManualStatUpdate stays true while the
 * request and that popup are open. UpdateHeaderOnCollected clears it and copies coins and gold
 * into the header once the popup closes.
 */
using System;
using EZData;
using QuaneRel.Utils;
using UnityClient;
using UnityClient.UI;
using UnityEngine;
using Logger = SimpleLogger.Logger;
namespace QuaneRel.Context
{
    public class ComebackBonusContext : EZData.Context
    {
        private readonly INetworkManager _networkManager;

        [Ninject.Inject]
        public CollectedPopup CollectedPopup { get; set; }

        [Ninject.Inject]
        public DialogPopup DialogPopup { get; set; }

        [Ninject.Inject]
        public HeaderContext Header { get; set; }

        [Ninject.Inject]
        public SocialBarContext SocialBarContext { get; set; }

        [Ninject.Inject]
        public UnityClient.UI.WindowsHandler WindowsHandler { get; set; }

        public ComebackBonusContext(INetworkManager networkManager)
        {
            this._networkManager = networkManager;
        }

        public bool TryComeBackBonus()
        {
            Logger.Log("TryComeBackBonus");
            var coins = _networkManager.Client.User.DbEntity.ComebackBonusCoins;
            var gold = _networkManager.Client.User.DbEntity.ComebackBonusGold;
            var currentDay = _networkManager.Client.ServerUtcNow.DayOfYear;

            // All of these must hold: the user has a bonus and a nickname, the day stored for that
            // nickname differs from today's day of year, the social bar is hidden and the main
            // window is current. A missing key reads as 0, which no day of year (1 to 366) equals,
            // so the day check passes the first time.
            if (_networkManager.Client.User.DbEntity.HasComeBackBonus
                && !string.IsNullOrEmpty(_networkManager.Client.User.DbEntity.Nickname)
                && currentDay != PlayerPrefs.GetInt(
                    _networkManager.Client.User.DbEntity.Nickname + "_comeback_autoshow_date")
                && !SocialBarContext.Visible
                && WindowsHandler.Current.Type == WindowType.Main)
            {
                DialogPopup.Init(() =>
                {
                    Header.ManualStatUpdate = true;
                    _networkManager.Client.MasterService.CollectComeBackBonus().OnReceived += res =>
                    {
                        DialogPopup.Init(null, DialogPopup.ButtonColor.BLUE);
                        if (res.HasResult && res.Result)
                        {
                            Debug.Log("Comeback bonus received");

                            if (_networkManager.Client.User.DbEntity.ComebackBonusCoins > 0)
                            {
                                var coinsReward = _networkManager.Client.User.DbEntity.ComebackBonusCoins;
                                CollectedPopup.AddItem(new CollectedItemInfo(CollectedPopup.Item.Gold,
                                    RewardParser.GetSpriteBase(CollectedPopup.Item.Gold), "+ " + coinsReward));
                            }

                            if (_networkManager.Client.User.DbEntity.ComebackBonusGold > 0)
                            {
                                var goldReward = _networkManager.Client.User.DbEntity.ComebackBonusGold;
                                CollectedPopup.AddItem(new CollectedItemInfo(CollectedPopup.Item.Crystals,
                                    RewardParser.GetSpriteBase(CollectedPopup.Item.Crystals), "+ " + goldReward));
                            }

                            DialogPopup.ClosePopup();
                            CollectedPopup.Show();
                            // Subscribed after Show; the handler removes itself, so each
                            // collection updates the header once.
                            CollectedPopup.OnClose += UpdateHeaderOnCollected;
                        }
                        else
                        {
                            // On failure the header is released at once, since the collected popup
                            // that would release it is not shown.
                            Header.ManualStatUpdate = false;
                        }
                    };
                    return false;
                }, DialogPopup.ButtonColor.BLUE);
                // The singular keys are used only for exactly 1: 1 coin and 5 gems picks
                // DAILY_COIN and DAILY_GEMS.
                DialogPopup.Show(Language.Get("DAILY_WELLCOME_BACK", "localization") +
                                 ((coins != 1) ? Language.Get("DAILY_COINS", "localization") : Language.Get("DAILY_COIN", "localization")) +
                                 " & " +
                                 ((gold != 1) ? Language.Get("DAILY_GEMS", "localization") : Language.Get("DAILY_GEM", "localization")), true, Language.Get("COLLECT", "localization"));
                // Recorded as soon as the dialog is shown, whether or not the bonus is then
                // collected, so it is not shown again automatically that day.
                PlayerPrefs.SetInt(_networkManager.Client.User.DbEntity.Nickname + "_comeback_autoshow_date", currentDay);
                return true;
            }
            return false;
        }

        private void UpdateHeaderOnCollected()
        {
            CollectedPopup.OnClose -= UpdateHeaderOnCollected;
            Header.ManualStatUpdate = false;
            Header.Coins = _networkManager.Client.User.DbEntity.Coins;
            Header.Crystals = _networkManager.Client.User.DbEntity.Gold;
        }
    }
}
