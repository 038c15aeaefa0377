/*
 * Drives the store window, connecting StoreManager's data to four tab contexts and switching which
 * tab is shown. Initialize hooks Configure to the currency panel's open-store event, so each
 * opening reconfigures the manager and every tab and then shows the coin tab. Exactly one tab is
 * visible after any Open call, and Back releases some tabs before returning to the previous
 * window.
 */
using System.Linq;
using QuaneRel.Context;
using QuaneRel.Client;
using QuaneRel.Db.Model.Entities.Static;
using Ninject;
using UnityEngine;
using UnityClient.Store.IAP;
using EZData;
using UnityClient.UI;
using System;

namespace QuaneRel.Store
{
    public class StoreScreen : EZData.Context, IInitializable, IDisposable, IVisibleProperty
    {
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        readonly StoreManager _storeManager;
        readonly IWindowsHandler _windowsHandler;
        readonly IInAppAdapter _iapAdapter;

        public EZData.Property<bool> VisibleProperty
        {
            get
            {
                // Logs the current value on every read, and Visible's getter and setter both read
                // it through here.
                Debug.LogFormat("[StoreScreen] VisibleProperty Get - OK, property: {0}", _privateVisibleProperty.GetValue());

                return _privateVisibleProperty;
            }
        }

        public bool Visible
        {
            get
            {
                return VisibleProperty.GetValue();
            }
            set
            {                
                VisibleProperty.SetValue(value);
            }
        }

        public StoreScreen(StoreManager storeManager, IWindowsHandler windowsHandler, IInAppAdapter iapAdapter)
        {
            _storeManager = storeManager;
            _windowsHandler = windowsHandler;
            _iapAdapter = iapAdapter;
        }

        /// <summary>
        /// Tab and menu contexts are filled by property injection after construction, so they are
        /// only usable once injection has run, as in Initialize and Configure.
        /// </summary>
        [Inject]
        public TalentCardTabContext TalentTab { get; set; }

        [Inject]
        public CoinTabContext CoinTab { get; set; }

        [Inject]
        public GemTabContext GemTab { get; set; }

        [Inject]
        public ChestTabContext ChestTab { get; set; }

        [Inject]
        public MenuContext Menu { get; set; }

        [Inject]
        public UserCurrencyContext UserCurrency { get; set; }

        public void Initialize()
        {
            // Every open-store event reruns Configure; the handler is removed again in Dispose.
            UserCurrency.OnOpenStore += Configure;
        }

        public void Dispose()
        {
            UserCurrency.OnOpenStore -= Configure;
        }

        public void Configure()
        {
            // Runs first so the manager's event handlers are attached before any tab can start a
            // purchase.
            _storeManager.Configure();
            ConfigureCoinTab();
            ConfigureGemTab();
            ConfigureChestTab();
            ConfigureTalentTab();

            // Coin is the default tab each time the store opens.
            OpenCoinTab();
        }

        void ConfigureTalentTab()
        {
            TalentTab.Configure();
        }

        void ConfigureChestTab()
        {
            // Only chest packages go to the chest tab, together with the manager it needs to buy
            // them.
            var packs = _storeManager.GetAllStorePackages().Where(p => p.StoreItemType == StoreItemType.Chests);
            ChestTab.Configure(packs, _storeManager);
        }

        void ConfigureGemTab()
        {
            IInAppAdapter iapAdapter = _iapAdapter;
            GemTab.Configure(iapAdapter);
        }

        void ConfigureCoinTab()
        {
            var packs = _storeManager.GetAllStorePackages().Where(p => p.StoreItemType == StoreItemType.Coins);
            CoinTab.Configure(packs);
        }

        public void OpenTalentTab()
        {
            CoinTab.Visible = false;
            TalentTab.Visible = true;
            GemTab.Visible = false;
            ChestTab.Visible = false;
        }

        public void OpenChestTab()
        {
            CoinTab.Visible = false;
            TalentTab.Visible = false;
            GemTab.Visible = false;
            ChestTab.Visible = true;
        }

        public void OpenCoinTab()
        {
            CoinTab.Visible = true;
            TalentTab.Visible = false;
            GemTab.Visible = false;
            ChestTab.Visible = false;
        }

        public void OpenGemTab()
        {
            CoinTab.Visible = false;
            TalentTab.Visible = false;
            GemTab.Visible = true;
            ChestTab.Visible = false;
        }

        /// <summary>
        /// Disposes only the talent and coin tabs before going back; the gem and chest tabs are
        /// left as they are.
        /// </summary>
        public void Back()
        {
            TalentTab.Dispose();
            CoinTab.Dispose();
            _windowsHandler.OpenPreviousWindow();
        }
    }
}
