/*
 * Offers the current hero's next tier for gold and can switch to the in-app-purchase popup
 * instead. Show builds the star row and title and reads the price from the next tier's GoldCost.
 * UnlockNextTier buys straight away if the user has enough gold. Otherwise it opens
 * FrictionlessPurchasePopup and passes this popup as the ICommand, so Do can run later. Do hands
 * the purchase to TierPurchaser, whose events carry the result.
 */
using UnityEngine;
using System;


using UnityClient;
using UnityClient.Common;

using EZData;
using UniRx;

using QuaneRel.Client.Purchases.Adapters;
using QuaneRel.Client.Purchases;
using QuaneRel.Client;
using FuseMisc;

using QuaneRel.InGame;

namespace QuaneRel.UI.Menu.Heroes.Advancement
{
	public class UnlockTierForCrystalsPopup : EZData.Context, ICommand
	{
		#region Properties Definition
		
		public EZData.Property<UnityEngine.Sprite> HeroBigSpriteProperty {
			get {
				return _privateHeroBigSpriteProperty;
			}
		}
		public UnityEngine.Sprite HeroBigSprite { 
			get { 
				return HeroBigSpriteProperty.GetValue();	
			}
			set { 
				HeroBigSpriteProperty.SetValue(value);
			}
		}
		private readonly EZData.Property<UnityEngine.Sprite> _privateHeroBigSpriteProperty = new EZData.Property<UnityEngine.Sprite>();
		
		public EZData.Property<int> PriceProperty {
			get {
				return _privatePriceProperty;
			}
		}
		public int Price { 
			get { 
				return PriceProperty.GetValue();	
			}
			set { 
				PriceProperty.SetValue(value);
			}
		}
		private readonly EZData.Property<int> _privatePriceProperty = new EZData.Property<int>();
		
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
		#endregion
		public EZData.Collection<HeroElementStar> Stars {
			get {
				return _privateStars;
			}
		}
		private readonly EZData.Collection<HeroElementStar> _privateStars = new EZData.Collection<HeroElementStar>();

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
		private readonly HeroesGridContext _heroesGrid;
		private readonly TierPurchaser _tierPurchaser;

		[Ninject.Inject]
		public AdvancementPopupContext AdvancementPopup {get;set;}
		
		[Ninject.Inject]
		public FrictionlessPurchasePopup FrictionlessPurchasePopup {get;set;}

		public UnlockTierForCrystalsPopup (
			UnityClient.INetworkManager networkManager, 
			HeroesGridContext heroesGrid, 
			TierPurchaser tierPurchaser)
		{
			_networkManager = networkManager;
			_heroesGrid = heroesGrid;
			_tierPurchaser = tierPurchaser;
		}

		System.IDisposable _animatorDisposable = UniRx.Disposable.Empty;
		public void Show ()
		{
			Stars.Clear ();
			var heroName = Language.Get(_heroesGrid.CurrentHero.Name.ToUpper()+"_FULLNAME", "localization");
			Title = string.Format(Language.Get("ADVANCEMENT_POPUP_TITLE", "localization"), heroName);
			
			// One star per unlocked tier plus one: a CurrentUnlockTier of 2 gives three stars (i =
			// 1, 2, 3).
			for (int i = 1; i <= _heroesGrid.CurrentHero.CurrentUnlockTier + 1; i++) 
			{
				Stars.Add (new HeroElementStar () {});
			}

			// The price comes from the entry after the current tier, so a CurrentUnlockTier of 2
			// reads Tiers[3].GoldCost.
			Price = _heroesGrid.CurrentHero.Character.PublicInfo.Class.Tiers [_heroesGrid.CurrentHero.CurrentUnlockTier+1].GoldCost;

			Visible = true;

			Animator.SetBool ("out", false);
			Animator.SetBool ("in", true);
		}

		public void OpenAdvancementPopup ()
		{
			Visible = false;
			// The IAP popup's Show reads the same current hero from the heroes screen, so both
			// popups describe the same character.
			AdvancementPopup.Show ();

			FuseboxxManager.Instance.EventHadnler.RegisterUIEvent ("Tier_advancement_gems", "other_options");
		}

		public void UnlockNextTier ()
		{
			// Compares against the Price set by the last Show, not a freshly read tier cost.
			if (_networkManager.Client.User.DbEntity.Gold >= Price) 
			{
				Do ();
			} 
			else 
			{
				// Passing this as the command lets the purchase popup call Do once gold is
				// available.
				FrictionlessPurchasePopup.Show ("tip", "descr", this, Currency.Gold, Price);
			}
            
			// The popup is hidden in both branches directly, without the "out" animation that
			// Close plays.
			Visible = false;
		}

		public void Close ()
		{
			Animator.SetBool ("in", false);
			Animator.SetBool ("out", true);

			// Visible stays true for seven frames while "out" plays. The stored subscription
			// disposes itself when the callback runs.
			_animatorDisposable = UniRx.Observable.TimerFrame (7, UniRx.FrameCountType.Update).Subscribe (_ =>
			{
				_animatorDisposable.Dispose ();
				Visible = false;
			}
			);
			
			FuseboxxManager.Instance.EventHadnler.RegisterUIEvent ("Tier_advancement_gems", "back");
		}

		/// <summary>
		/// Sends the gold purchase request for the current hero's character; success or failure
		/// arrives asynchronously through TierPurchaser's events.
		/// </summary>
		public void Do ()
		{
			_tierPurchaser.PurchaseTierForGold (_heroesGrid.CurrentHero.Character);

			FuseboxxManager.Instance.EventHadnler.RegisterUIEvent ("Tier_advancement_gems", "advance_for_gems");
		}
	}
}
