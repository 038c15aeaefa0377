/*
 * Manages visibility for a popup shown when the player lacks a currency. It keeps two separate
 * visibility flags, one for coins and one for every other currency, and Currency chooses which
 * flag Visible, ShowNotEnoughCurrencyPopup and CloseNotEnoughCurrencyPopup act on. VisibleProperty
 * only mirrors the last value assigned to Visible, while the Visible getter reads the chosen flag.
 * The constructor registers the popup with ShadowPopup. ShowPopup and ClosePopup add it to and
 * remove it from the injected PopupQueue, so that property must be injected before either is
 * called.
 */
using EZData;
using QuaneRel.Client;
using QuaneRel.InGame;
using Ninject;
using UnityClient;
using UnityClient.Store.Purchasers;
using UnityClient.UI;

namespace Assets.Scripts.Contexts.MenuContext.Popup
{
    public class NotEnoughCurrencyPopup : Context, IQueablePopup, IVisible
    {
        readonly IWindowsHandler _windowsHandler;
        readonly FrictionlessPurchaser _frictionlessPurchaser;

        public NotEnoughCurrencyPopup(IWindowsHandler windowsHandler, FrictionlessPurchaser frictionlessPurchaser, ShadowPopup shadowPopup)
        {
            _windowsHandler = windowsHandler;
            _frictionlessPurchaser = frictionlessPurchaser;

            shadowPopup.Register(this);
        }
        

        /// <summary>
        /// Set this before showing. If it changes while the popup is shown, closing clears the flag
        /// for the new currency and leaves the old flag true.
        /// </summary>
        public Currency Currency { get; set; }
        
        public void OpenStoreWindow()
        {
        }



        /// <summary>
        /// First clears the flag for the current currency, then takes the popup out of the queue.
        /// </summary>
        public void Cancel()
        {
            CloseNotEnoughCurrencyPopup();
            ClosePopup();
        }




        public Property<bool> VisibleProperty { get; } = new Property<bool>();
       public bool Visible
        {
            get
            {
                // Any currency other than Coin reads the crystals flag. VisibleProperty is not
                // consulted here.
                return (Currency == Currency.Coin) ? CoinsPopupVisible : CrystalsPopupVisible;
            }

            set
            {
                if(value) {
                    ShowNotEnoughCurrencyPopup();
                }
                else {
                    CloseNotEnoughCurrencyPopup();
                }
                
                // Written after the flag changes, so listeners on VisibleProperty see the
                // per-currency flag already updated.
                VisibleProperty.SetValue(value);
            }
        }



        public Property<bool> CoinsPopupVisibleProperty { get; } = new Property<bool>();
        bool CoinsPopupVisible
        {
            get { return CoinsPopupVisibleProperty.GetValue(); }
            set { CoinsPopupVisibleProperty.SetValue(value); }
        }

        public Property<bool> CrystalsPopupVisibleProperty { get; } = new Property<bool>();
        bool CrystalsPopupVisible
        {
            get { return CrystalsPopupVisibleProperty.GetValue(); }
            set { CrystalsPopupVisibleProperty.SetValue(value); }
        }



        public void ShowNotEnoughCurrencyPopup()
        {
            if (Currency == Currency.Coin)
            {
                CoinsPopupVisible = true;
            }
            else
            {
                CrystalsPopupVisible = true;
            }
        }

        void CloseNotEnoughCurrencyPopup()
        {
            if (Currency == Currency.Coin)
            {
                CoinsPopupVisible = false;
            }
            else
            {
                CrystalsPopupVisible = false;
            }
        }

        #region Queue Popup

        /// <summary>
        /// Filled by property injection after construction; it is null inside the constructor.
        /// </summary>
        [Inject]
        public PopupQueue PopupQueue { get; set; }


        public void ShowPopup()
        {
            PopupQueue.AddToQueue(this);
        }

        public void ClosePopup()
        {
            PopupQueue.RemoveFromQueue(this);
        }

        #endregion
    }
}
