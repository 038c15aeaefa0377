/*
 * Backs the amulet store screen by listening to the amulet store for the selected amulet and to
 * the hero grid for the selected hero, and turning their data into bindable prices, hero stock and
 * the remaining duration of an active amulet. Two popup jumpers slide the side panels in and out.
 * Initialize gives them their position and visibility properties, so it must run before they move.
 * Activate routes a purchase through the store or one of two popups, and Update drives the
 * duration slider and the jumpers each frame. Dispose detaches the handlers attached in the
 * constructor and by the Duration setter.
 */
using EZData;
using QuaneRel.Client;
using QuaneRel.InGame;
using QuaneRel.UI.Menu.Heroes;
using System;
using Ninject;
using UnityClient.Common;
using Assets.Scripts.Contexts.MenuContext.Popup;
using UnityClient.Heroes;
using UnityClient.Purchases.Entities;
using UnityClient.Store;
using UnityEngine;

public class AmuletStoreContext : Context, IUpdatable, IDisposable, IInitializable
{
	private readonly IAmuletStore _amuletStore;
	private readonly HeroesGridContext _heroGrid;

	private readonly PopupJumper _popupJumperLeft;
	private readonly PopupJumper _popupJumperRight;

	private IdleHero _currentHero;

	bool _panelsHidden;

	public AmuletStoreContext(
		IAmuletStore amuletStore, 
		HeroesGridContext heroSelectorContext,
		[Named("Left")] PopupJumper popupJumperLeft,
		[Named("Right")] PopupJumper popupJumperRight
		)
	{
		_amuletStore = amuletStore;
		_heroGrid = heroSelectorContext;

		_amuletStore.OnAmuletSelected += amuletStore_OnAmuletSelected;
		_heroGrid.OnHeroSelected += heroSelectorContext_OnHeroSelected;

		// Each jumper is given the side opposite to its name, and this happens before any DoMove
		// or DoHide call can reach it.
		popupJumperLeft.Side = PopupJumper.JumpSide.RIGHT;
		popupJumperRight.Side = PopupJumper.JumpSide.LEFT;
		_popupJumperLeft = popupJumperLeft;
		_popupJumperRight = popupJumperRight;

		// Activating or deactivating the context through ActiveProperty slides both panels in or
		// out via activeProperty_OnChange.
		ActiveProperty.OnChange += activeProperty_OnChange;
	}

	private void activeProperty_OnChange()
	{
		// On activation, Visible is raised before the panels move, so the shared VisibleProperty
		// and the amulet preview check in amuletStore_OnAmuletSelected already see the screen as
		// shown. Deactivation passes false as DoHide's first argument, while TouchPanel passes
		// true.
		if (Active)
		{
			Visible = true;
			_popupJumperLeft.DoMove(string.Empty);
			_popupJumperRight.DoMove(string.Empty);
		}
		else
		{
			_popupJumperLeft.DoHide(false, string.Empty);
			_popupJumperRight.DoHide(false, string.Empty);
		}
	}

    public void Initialize()
    {
		// The left jumper follows ActivatePosition and the right one follows StockPosition. Both
		// read the same VisibleProperty, so one Visible value governs both panels and gates their
		// per-frame Update calls.
		_popupJumperLeft.PositionProperty = ActivatePositionProperty;
		_popupJumperRight.PositionProperty = StockPositionProperty;

		_popupJumperLeft.VisibleProperty = VisibleProperty;
		_popupJumperRight.VisibleProperty = VisibleProperty;
	}

    private void heroSelectorContext_OnHeroSelected(IdleHero hero)
	{
		// Locked heroes are ignored, so _currentHero and the stock panel keep the values of the
		// last unlocked hero.
		if (!hero.Unlocked)
		{
			return;
		}

		_currentHero = hero;

		QuaneRel.Common.GameBalance.StockV totalStock = hero.CurrentStock;

		// The current stock is passed as both of the first two arguments, followed by the hero's
		// base and max stock and a final 0.
		CurrentStock.SetData(totalStock, totalStock, hero.BaseStock, hero.MaxStock, 0);
	}

	private void amuletStore_OnAmuletSelected(Amulet amulet)
	{
		// A missing coin or crystal price becomes 0, which the price setters store as an empty
		// string.
		CoinPrice = amulet.CoinPrice.HasValue
			? amulet.CoinPrice.Value
			: 0;

		CrystalPrice = amulet.CrystalPrice.HasValue
			? amulet.CrystalPrice.Value
			: 0;

		// The duration widget and its countdown are shown only when the store reports the selected
		// amulet as active, and durationTimer_OnElapsed hides the widget again when the timer runs
		// out.
		if (_amuletStore.CurrentAmuletIsActive)
		{
			Duration.Visible = true;
			Duration.Timer.Run(_amuletStore.RemainDuration);
		}
		else
		{
			Duration.Visible = false;
		}

		// The amulet model is placed on the hero only while the screen is visible, an AmuletPool
		// instance exists and an unlocked hero has been selected.
		if (Visible && AmuletPool.Instance != null && _currentHero != null)
		{
			AmuletPool.Instance.ShowAmulet(amulet.Title, _currentHero.Transform);
		}
		SimpleLogger.Logger.Log(
			"OnAmuletSelected: " + amulet.Title +
				", CoinPrice = " + CoinPrice +
				", CrystalPrice = " + CrystalPrice);
	}

	public void TouchPanel()
	{
		// Each tap flips between hiding both panels and moving them back in. The flag starts
		// false, so the first tap hides.
		_panelsHidden = !_panelsHidden;

		if (_panelsHidden)
		{
			_popupJumperLeft.DoHide(true, string.Empty);
			_popupJumperRight.DoHide(true, string.Empty);
		}
		else
		{
			_popupJumperRight.DoMove(string.Empty);
			_popupJumperLeft.DoMove(string.Empty);
		}
	}

	public void SelectAmulet(Amulet amulet)
	{
		// This only forwards to the store; prices and duration change when the store raises
		// OnAmuletSelected.
		_amuletStore.SetCurrentAmulet(amulet);
	}

	public Property<bool> VisibleProperty { get; } = new Property<bool>();

	public bool Visible
	{
		get { return VisibleProperty.GetValue(); }
		set { VisibleProperty.SetValue(value); }
	}

	public Property<string> CoinPriceProperty { get; } = new Property<string>();

	public int CoinPrice
	{
		// The text property is the stored form: 0 is kept as an empty string and read back as 0,
		// and any other value is kept as its decimal text, so 250 becomes "250" and parses back to
		// 250.
		get { return CoinPriceProperty.GetValue() != string.Empty ? int.Parse(CoinPriceProperty.GetValue()) : 0; }
		set { CoinPriceProperty.SetValue(value == 0 ? string.Empty : value.ToString()); }
	}

	public Property<string> CrystalPriceProperty { get; } = new Property<string>();

	public int CrystalPrice
	{
		// Uses the same empty-string-for-zero scheme as CoinPrice.
		get { return CrystalPriceProperty.GetValue() != string.Empty ? int.Parse(CrystalPriceProperty.GetValue()) : 0; }
		set { CrystalPriceProperty.SetValue(value == 0 ? string.Empty : value.ToString()); }
	}

	public Property<bool> ActiveProperty { get; } = new Property<bool>();

	bool Active
	{
		get { return ActiveProperty.GetValue(); }
		set { ActiveProperty.SetValue(value); }
	}

	#region Duration

	public readonly VariableContext<StoreDurationContext> DurationEzVariableContext = new VariableContext<StoreDurationContext>();

	/// <summary>
	/// Setting Duration attaches durationTimer_OnElapsed to the new context's timer, and Dispose
	/// detaches it from whichever context is current at that time.
	/// </summary>
	[Inject]
	public StoreDurationContext Duration
	{
		get { return DurationEzVariableContext.Value; }
		set
		{
			DurationEzVariableContext.Value = value;
			Duration.Timer.OnElapsed += durationTimer_OnElapsed;
		}
	}

	void durationTimer_OnElapsed()
	{
		Debug.Log("Duration timer elapsed");

		Duration.Visible = false;

		Duration.Timer.EnableStringReloading = false;
	}

	#endregion

	#region Position

	public Property<Vector3> ActivatePositionProperty { get; } = new Property<Vector3>();

	public Vector3 ActivatePosition
	{
		get { return ActivatePositionProperty.GetValue(); }
		set { ActivatePositionProperty.SetValue(value); }
	}

	public Property<Vector3> StockPositionProperty { get; } = new Property<Vector3>();

	public Vector3 StockPosition
	{
		get { return StockPositionProperty.GetValue(); }
		set { StockPositionProperty.SetValue(value); }
	}

	#endregion

	private readonly Collection<AmuletContext> _privateAmulets = new Collection<AmuletContext>();

	/// <summary>
	/// The amulet is registered with the store before its context joins Amulets, and the method
	/// returns whatever Amulets.Add returns.
	/// </summary>
	public int AddAmulet(AmuletContext amuletContext)
	{
		_amuletStore.AddAmulet(amuletContext.Amulet);

		return Amulets.Add(amuletContext);
	}

	public Collection<AmuletContext> Amulets { get { return _privateAmulets; } }

	#region Context Variables

	public readonly VariableContext<StockContext> StockEzVariableContext = new VariableContext<StockContext>();

	[Inject]
	public StockContext CurrentStock
	{
		get { return StockEzVariableContext.Value; }
		set { StockEzVariableContext.Value = value; }
	}


	public readonly VariableContext<SwitchAmuletPopup> SwitchAmuletPopupEzVariableContext = new VariableContext<SwitchAmuletPopup>();

	[Inject]
	public SwitchAmuletPopup SwitchAmuletPopup
	{
		get { return SwitchAmuletPopupEzVariableContext.Value; }
		set { SwitchAmuletPopupEzVariableContext.Value = value; }
	}

	[Inject]
	public ILoginPopup LoginPopup { get; set; }

	[Inject]
	public NotEnoughCurrencyPopup NotEnoughCurrencyPopup { get; set; }

	#endregion

	public void Activate()
	{
		// The checks run in order. If the store reports the purchase cannot be made, the
		// not-enough-currency popup is set to coins and shown. A user who already has an active
		// amulet gets the switch popup instead of a purchase. Only otherwise is Purchase called
		// here.
		if (!_amuletStore.CanPurchase)
		{
			NotEnoughCurrencyPopup.Currency = Currency.Coin;
			NotEnoughCurrencyPopup.ShowNotEnoughCurrencyPopup();
			return;
		}

		if (_amuletStore.UserHasActiveAmulet)
		{
			SwitchAmuletPopup.ShowPopup();
		}
		else
		{
			_amuletStore.Purchase();
		}
	}

	public void Update()
	{
		// The slider tracks the store's remaining-duration fraction only while the duration widget
		// is shown, and the jumpers animate only while the screen is visible.
		if (Duration.Visible)
		{
			Duration.SliderValue = _amuletStore.RemainDurationTimeInPercent;
		}

		if (Visible)
		{
			_popupJumperLeft.Update();
			_popupJumperRight.Update();
		}
	}

	public void Dispose()
	{
		// Duration must have been set before Dispose, because its timer is read here.
		ActiveProperty.OnChange -= activeProperty_OnChange;
		_amuletStore.OnAmuletSelected -= amuletStore_OnAmuletSelected;
		_heroGrid.OnHeroSelected -= heroSelectorContext_OnHeroSelected;

		Duration.Timer.OnElapsed -= durationTimer_OnElapsed;
	}
}
