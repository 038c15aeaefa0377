/*
 * Popup that lists, for one tier, the chest types sold in the store that are available at that
 * tier. Show records the tier and adds the popup to the injected queue. The list and flag are
 * rebuilt whenever Visible turns true, using the tier from the last Show. Dispose detaches the
 * visibility handler and empties the list.
 */
using System.Collections.Generic;
using System.Linq;
using EZData;
using QuaneRel.Chests;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Store;
using QuaneRel.UI.Menu.Tiers;
using Ninject;
using Ninject.Parameters;
using Ninject.Syntax;
using SimpleLogger;
using UnityClient;
using UnityClient.Common;
using UnityEngine;
using QuaneRel.Talents;
using Assets.Scripts.Contexts.MenuContext.Popup;
using UnityClient.Messaging;

public class TierInfoPopup : Context, IQueablePopup, System.IDisposable, IVisible {
	private readonly TierManager _tierManager;
	private readonly ChestManager _chestManager;
	private readonly StoreManager _storeManager;
	private int _userTier;
	private System.IDisposable _closeTimerDisposable = UniRx.Disposable.Empty;

	public TierInfoPopup(TierManager tierManager, ChestManager chestManager, StoreManager storeManager) {
		_tierManager = tierManager;
		_chestManager = chestManager;
		_storeManager = storeManager;
		// Detached again in Dispose.
		VisibleProperty.OnChange += visibleProperty_OnChange;
	}

	private void visibleProperty_OnChange() {
		// Content is loaded only on becoming visible. Hiding the popup leaves Items as they were.
		if (Visible) {
			// The flag follows the tier passed to Show, not one read from the player.
			TierFlag = "tier_flag_" + _userTier;
			LoadTierChests();
		}
	}

	public void Show(int tierNumber) {
		// Stored before queueing, so the visibility handler reads this tier when the popup
		// appears.
		_userTier = tierNumber;
		ShowPopup();
	}

	private void LoadTierChests() {
		// Cleared first, so showing the popup again does not duplicate entries.
		Items.Clear();
		// Collects the sub-type ids of store packages whose item type is Chests.
		var chestTypes = _storeManager.GetAllStorePackages()
			.Where(p => p.StoreItemType == StoreItemType.Chests)
			.Select(x => x.SubTypeId).ToList();

		List<ChestType> availableChestTypesByTier = _chestManager.GetAvailableChestTypesByTier(_userTier, chestTypes);

		foreach (ChestType availableChestByTier in availableChestTypesByTier) {
			Items.Add(new ChestGuaranteesContext(availableChestByTier, _userTier));
		}
	}

	/// <summary>
	/// Set by injection; ShowPopup and ClosePopup need it set before they run.
	/// </summary>
	[Inject]
	public PopupQueue PopupQueue { get; set; }

	public void ShowPopup() {
		PopupQueue.AddToQueue(this);
	}

	public void ClosePopup() {
		PopupQueue.RemoveFromQueue(this);
	}

	public void Dispose() {
		VisibleProperty.OnChange -= visibleProperty_OnChange;
		Items.Clear();
	}

	private readonly Collection<ChestGuaranteesContext> _privateItems = new Collection<ChestGuaranteesContext>(cacheElements: false);
	public Collection<ChestGuaranteesContext> Items
	{
		get
		{
			return _privateItems;
		}
	}

	private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
	public Property<bool> VisibleProperty
	{
		get
		{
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
			VisibleProperty.SetValue(value, false);
		}
	}

	private readonly Property<string> _privateTierFlagProperty = new Property<string>();
	public Property<string> TierFlagProperty
	{
		get
		{
			return _privateTierFlagProperty;
		}
	}

	public string TierFlag
	{
		get
		{
			return TierFlagProperty.GetValue();
		}
		set
		{
			TierFlagProperty.SetValue(value, false);
		}
	}
}
