/*
 * Shows the in-app-purchase tier choices for the hero currently selected on the heroes screen. The
 * constructor builds a fixed set of button contexts and subscribes to the shared TierPurchaser's
 * success event. Show configures those buttons from the store's products, fills the localized
 * texts, plays the popup's "in" animation and brings the buttons in one after another. Close plays
 * "out" and hides and resets everything seven frames later. A successful purchase reloads the
 * hero, refreshes the buttons and closes the popup; Dispose cancels pending timers and
 * unsubscribes.
 */
using UnityEngine;
using System;
using UnityEngine.UI;

using UnityClient;
using EZData;
using UniRx;

using QuaneRel.Db.Model.Entities.Static;

using FuseMisc;

namespace QuaneRel.UI.Menu.Heroes.Advancement
{
	public class AdvancementPopupContext : EZData.Context, IDisposable 
	{




        #region Properties Definition
        public EZData.Collection<AdvancementButtonsContext> AdvancementButtons {
			get {
				return _privateAdvancementButtons;
			}
		}
		/// <summary>
		/// Created once and never replaced, so bindings to it stay valid. Its size is fixed by the
		/// constructor, and Show and InitAdvancementButtons only reconfigure the existing items.
		/// </summary>
		private readonly EZData.Collection<AdvancementButtonsContext> _privateAdvancementButtons = new EZData.Collection<AdvancementButtonsContext>();
		
		public EZData.Property<string> TitleProperty {
			get {
				return _privateTitleProperty;
			}
		}
		public string Title { 
			get { 
				return TitleProperty.GetValue();	
			}
			set { 
				TitleProperty.SetValue(value);
			}
		}
		private readonly EZData.Property<string> _privateTitleProperty = new EZData.Property<string>();
		
		public EZData.Property<string> DescriptionProperty {
			get {
				return _privateDescriptionProperty;
			}
		}
		public string Description { 
			get { 
				return DescriptionProperty.GetValue();	
			}
			set { 
				DescriptionProperty.SetValue(value);
			}
		}
		private readonly EZData.Property<string> _privateDescriptionProperty = new EZData.Property<string>();
		#endregion
		/// <summary>
		/// Holds the staggered button entry timers started by Show. Close and Dispose clear it,
		/// which cancels any entries that have not fired yet.
		/// </summary>
		private readonly UniRx.CompositeDisposable _disposables = new UniRx.CompositeDisposable();
		
		
		
		public EZData.Property<bool> VisibleProperty {
			get {
				return _privateVisibleProperty;
			}
		}
		public bool Visible { 
			get { 
				return VisibleProperty.GetValue();	
			}
			set { 
				VisibleProperty.SetValue(value);
			}
		}
		private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();

		public EZData.Property<UnityEngine.Animator> AnimatorProperty {
			get {
				return _privateAnimatorProperty;
			}
		}
		public UnityEngine.Animator Animator { 
			get { 
				return AnimatorProperty.GetValue();	
			}
			set { 
				AnimatorProperty.SetValue(value);
			}
		}
		private readonly EZData.Property<UnityEngine.Animator> _privateAnimatorProperty = new EZData.Property<UnityEngine.Animator>();

		private readonly UnityClient.INetworkManager _networkManager;
		private readonly HeroesScreenContext _heroesScreen;
		private readonly TierPurchaser _tierPurchaser;

		public AdvancementPopupContext (UnityClient.INetworkManager networkManager, TierPurchaser tierPurchaser, HeroesScreenContext heroesScreen)
		{
			_networkManager = networkManager;
			_tierPurchaser = tierPurchaser;
			_heroesScreen = heroesScreen;

			// Creates one button per tier from 2 up to NewTiersPerClass. For example, a value of 6
			// gives five buttons for tiers 2 to 6. Show animates indexes 0 to 4, so it relies on
			// at least five buttons existing.
			for (int i = 2; i <= _networkManager.Client.Balance.SharedCharacter.NewTiersPerClass; i++) 
			{
				var abc = new AdvancementButtonsContext (this);
				AdvancementButtons.Add(abc);

			}

			// Removed again in Dispose; until then every successful tier purchase through this
			// purchaser calls back into this popup.
			_tierPurchaser.OnTierPurchaseSuccessfull += OnTierPurchaseSuccessfull;
		}

		/// <summary>
		/// Holds the Close timer. Starting as Disposable.Empty lets Dispose run before Close has
		/// ever been called.
		/// </summary>
		System.IDisposable _animatorDisposable = UniRx.Disposable.Empty;
		public void Show ()
		{
			// Runs before the popup becomes visible, so the buttons already show the hero's
			// current unlock tier.
			InitAdvancementButtons ();

			// The key is the upper-cased hero name plus "_FULLNAME", so a hero named "Knight"
			// looks up "KNIGHT_FULLNAME".
			var heroName = Language.Get(_heroesScreen.HeroesGrid.CurrentHero.Name.ToUpper()+"_FULLNAME", "localization");
			Title = string.Format(Language.Get("ADVANCEMENT_POPUP_TITLE", "localization"), heroName);
			Description = string.Format(Language.Get("ADVANCEMENT_POPUP_DESCR", "localization"), heroName);
			Visible = true;


			// "out" is cleared before "in" is set so the animator does not stay in its closing
			// state after an earlier Close.
			Animator.SetBool("out", false);
			Animator.SetBool("in", true);

			int delayTimeFrame = 0;

			UniRx.Observable.TimerFrame (delayTimeFrame, UniRx.FrameCountType.Update).Subscribe (_ =>
			 {
				AdvancementButtons.GetItem(0).Animator.SetBool("out", false);
				AdvancementButtons.GetItem(0).Animator.SetBool("in", true);
			}).AddTo (_disposables);

			// The "+=" returns the updated value, so the five buttons start 0, 4, 8, 12 and 16
			// frames after Show.
			UniRx.Observable.TimerFrame (delayTimeFrame += 4, UniRx.FrameCountType.Update).Subscribe (_ =>
			 {
				AdvancementButtons.GetItem(1).Animator.SetBool("out", false);
				AdvancementButtons.GetItem(1).Animator.SetBool("in", true);
			}).AddTo (_disposables);

			UniRx.Observable.TimerFrame (delayTimeFrame += 4, UniRx.FrameCountType.Update).Subscribe (_ =>
			 {
				AdvancementButtons.GetItem(2).Animator.SetBool("out", false);
				AdvancementButtons.GetItem(2).Animator.SetBool("in", true);
			}).AddTo (_disposables);

			UniRx.Observable.TimerFrame (delayTimeFrame += 4, UniRx.FrameCountType.Update).Subscribe (_ =>
			 {
				AdvancementButtons.GetItem(3).Animator.SetBool("out", false);
				AdvancementButtons.GetItem(3).Animator.SetBool("in", true);
			}).AddTo (_disposables);

			UniRx.Observable.TimerFrame (delayTimeFrame += 4, UniRx.FrameCountType.Update).Subscribe (_ =>
			 {
				AdvancementButtons.GetItem(4).Animator.SetBool("out", false);
				AdvancementButtons.GetItem(4).Animator.SetBool("in", true);
			}).AddTo (_disposables);
		}

		void InitAdvancementButtons ()
		{
			// Button i gets product i and tier i + 2, so the order of the store's product list
			// decides which product each tier button sells.
			var tierProducts = _tierPurchaser.GetAllIapTierProductsForClass (_heroesScreen.HeroesGrid.CurrentHero.Character.PublicInfo.Class);

			// An empty list is only logged. The loop then configures nothing, and the buttons keep
			// whatever configuration they had before.
			if (tierProducts.Count == 0) 
			{
				SimpleLogger.Logger.Log<AdvancementPopupContext> (SimpleLogger.Logger.Level.Error, "tierProducts = 0, class " + _heroesScreen.HeroesGrid.CurrentHero.Name, true);
			}

			for (int i = 0; i < tierProducts.Count; i++) 
			{
				var abc = AdvancementButtons.GetItem (i);

				SimpleLogger.Logger.Log<AdvancementPopupContext>("button index = " + i + ", tier = " + (i + 2) + ", class " +  _heroesScreen.HeroesGrid.CurrentHero.Name, true);

				abc.Configure (tierProducts[i], _heroesScreen.HeroesGrid.CurrentHero.Character.PublicInfo.Class, i + 2, _heroesScreen.HeroesGrid.CurrentHero.CurrentUnlockTier);
			}
		}

		public void Close ()
		{
            Animator.SetBool("in", false);
            Animator.SetBool("out", true);

            // After seven frames the popup hides and each button is reset to alpha 0 with "out"
            // set, so the next Show starts from hidden buttons. The subscription is assigned
            // before the delayed callback runs, which lets the callback dispose itself.
            _animatorDisposable = UniRx.Observable.TimerFrame(7, UniRx.FrameCountType.Update).Subscribe(_ =>
            {
                _animatorDisposable.Dispose();

                Visible = false;

                for (int i = 0; i < AdvancementButtons.Count; i++)
                {
                    AdvancementButtons.GetItem(i).Alpha = 0;
                    AdvancementButtons.GetItem(i).Animator.SetBool("in", false);
                    AdvancementButtons.GetItem(i).Animator.SetBool("out", true);
                }
            }
            );
            // Cancels button entry timers that have not fired yet, so a quick close does not bring
            // buttons back in.
            _disposables.Clear();

			FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("Tier_advancement_iap", "back");
		}

		/// <summary>
		/// Only starts the store purchase. The result arrives later through
		/// OnTierPurchaseSuccessfull or the purchaser's failure event.
		/// </summary>
		public void BuyTierForIAP (int tierNr, CharacterClass characterClass)
		{
			SimpleLogger.Logger.Log<AdvancementPopupContext> ("BuyTierForIAP -> tierNr = " + tierNr + ", characterClass = " + characterClass.Name, false);
			_tierPurchaser.PurchaseTierIap (tierNr, characterClass);
		}

		void OnTierPurchaseSuccessfull (int tierNr, CharacterClass characterClass)
		{
			// The hero is reloaded first so that InitAdvancementButtons passes the new
			// CurrentUnlockTier to the buttons.
			_heroesScreen.HeroesGrid.CurrentHero.ReloadCharacter ();
            InitAdvancementButtons ();
			Close ();
		}

		public void Dispose ()
		{
			_animatorDisposable.Dispose ();
			_disposables.Clear ();
			_tierPurchaser.OnTierPurchaseSuccessfull -= OnTierPurchaseSuccessfull;
		}
	}
}
