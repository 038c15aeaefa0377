/*
 * Keeps bindable coin and gem counts in step with the game currency streams, plays a purchase
 * sound whenever a count rises, and opens the store window on request. Construction only stores
 * the dependencies. Configure must be called to start the two subscriptions. Both subscriptions
 * are collected in one CompositeDisposable and ended together by Dispose.
 */
using System;
using EZData;
using QuaneRel.UserInfo;
using UniRx;
using UnityClient.UI;

namespace QuaneRel.Context
{
    public class UserCurrencyContext: EZData.Context, IDisposable
    {
        #region Properties
        
        private readonly Property<int> _privateCoinsProperty = new Property<int>();
        
        public Property<int> CoinsProperty
        {
            get
            {
                return _privateCoinsProperty;
            }
        }
        
        public int Coins
        {
            get {  return CoinsProperty.GetValue(); }
            set {  CoinsProperty.SetValue(value, false); }
        }
        
        private readonly Property<int> _privateGemsProperty = new Property<int>();
        
        public Property<int> GemsProperty
        {
            get
            {
                return _privateGemsProperty;
            }
        }
        
        public int Gems
        {
            get {  return GemsProperty.GetValue(); }
            set {  GemsProperty.SetValue(value, false); }
        }
        
        
        #endregion

        /// <summary>
        /// Holds both currency subscriptions made in Configure, so Dispose can end them at once.
        /// </summary>
        private readonly CompositeDisposable _disposable;
        private readonly IGameCurrency _gameCurrency;
        private readonly IWindowsHandler _windowsHandler;

        public UserCurrencyContext(IGameCurrency gameCurrency, IWindowsHandler windowsHandler)
        {
            _gameCurrency = gameCurrency;
            _windowsHandler = windowsHandler;
            _disposable = new CompositeDisposable();
        }

        public void Configure()
        {
            _gameCurrency.Soft.Subscribe(coins =>
            {
                // The check runs before the assignment, so it compares against the previous count.
                // Going from 100 to 150 coins plays the sound; going from 150 to 120 does not.
                if (Coins < coins)
                {
                    AudioManager.Instance.PlayUISound(MenuSound.UI.BuyCoins, SoundPriority.High,true);
                }
                Coins = coins;
            }).AddTo(_disposable);
            _gameCurrency.Hard.Subscribe(gems =>
            {
                if (Gems < gems)
                {
                    AudioManager.Instance.PlayUISound(MenuSound.UI.BuyGems, SoundPriority.High,true);
                }
                Gems = gems;
            }).AddTo(_disposable);
        }

        public void Dispose()
        {
            _disposable.Dispose();
        }
        
        
        public event Action OnOpenStore;
        /// <summary>
        /// Plays the sound and shows the store window before raising OnOpenStore, so listeners run
        /// after the window has been requested. The null check skips the raise when nothing is
        /// subscribed.
        /// </summary>
        public void OpenStore()
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.ShopPanelOpen, SoundPriority.High,true);
            _windowsHandler.ShowWindowByName(WindowType.Store);
            if (OnOpenStore != null){OnOpenStore();}
        }
    }
}
