/*
 * Drives the screen where the player picks a hero's abilities before a match, keeping three
 * ability cells, three equipment slots and the match price in step with the selected hero.
 * Selecting an unlocked hero rebuilds the class's ability settings and the user's owned abilities,
 * then fills the slots and cells, selects slot 0 and recomputes the price. Equipping an ability
 * updates the matching cell at once, then asks the server, and recomputes the price when the
 * server confirms. Showing or hiding the screen sends analytics events and may show ads for the
 * current game mode. Flush clears the per-hero state and Dispose removes the event handlers added
 * by the constructor and Initialize.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using Ninject;
using UnityEngine;
using UnityClient;
using QuaneRel.UI.Menu.Heroes;
using EZData;
using UnityClient.Heroes;
using QuaneRel.Common;
using UnityClient.Flush;
using Tutorial.Menu;
using Tutorial;
using QuaneRel.GameServer;
using QuaneRel;
using QuaneRel.UI;
using SimpleLogger;
using Logger = SimpleLogger.Logger;
using QuaneRel.FuseboxxAds;
using QuaneRel.Socials;

namespace Abilities.Menu 
{
    /// <summary>
    /// Screen model for the ability library. The Property fields notify listeners through OnChange,
    /// which this class and its bound views subscribe to.
    /// </summary>
    public class AbilityLibrary : Context, IInitializable, IFlushable, IDisposable
    {
		private readonly HeroesGridContext _heroSelector;
		private readonly INetworkManager _networkManager;
    	private readonly IKernel _kernel;
		private readonly TutorialDataHandler _tutorialDataHandler;
        private readonly GCManager _gcManager;
        private readonly AdManager _adManager;
        private readonly SmartTipHandler _smartTipHandler;

        public AbilityLibrary(HeroesGridContext heroSelector, 
            INetworkManager networkManager, 
            IKernel kernel,
            AdManager adManager,
            TutorialDataHandler tutorialDataHandler,
            SmartTipHandler smartTipHandler,
            GCManager gcManager) 
		{
            _heroSelector = heroSelector;
			_networkManager = networkManager;
            _kernel = kernel;
			_tutorialDataHandler = tutorialDataHandler;
            _gcManager = gcManager;
            _adManager = adManager;
            _smartTipHandler = smartTipHandler;
            // Subscribed in the constructor rather than in Initialize, so visibility changes are
            // handled even before Initialize runs. Dispose removes it.
            VisibleProperty.OnChange += visibleProperty_OnChange;
		}

        /// <summary>
        /// Runs on every visibility change. On show it also plays the "in" animation, so Animator
        /// must already be assigned or the trigger call fails. On hide it only picks an exit ad
        /// zone from the current game mode.
        /// </summary>
        void visibleProperty_OnChange()
		{
            if(Visible == true)
            {
                // Without a selected owned ability, the hero is reported as the analytics
                // parameter instead.
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("battle");
                // The ability parameter is taken from the selected cell, which must hold a user
                // ability.
                if(Cells.SelectedItem != null && Cells.SelectedItem.UserAbility != null)
                {
                    FuseboxxManager.Instance.EventHadnler.SetCurrentBattleAbilityHeroParameter(GetAbilityById(Cells.SelectedItem.UserAbility.AbilityId.Value));
                }
                else
                {
                    FuseboxxManager.Instance.EventHadnler.SetCurrentBattleHeroParameter(SelectedHero);
                }
                Animator.SetTrigger("in");
                // Cooperative mode comes from the current map's own flag and is refreshed on each
                // show.
                IsCooperative = MapManager.Instance.Current.IsFacebookBattle;
                if (MapManager.Instance.Current.GameMode == QuaneRel.InGame.GameMode.Deathmatch)
                {
                     _adManager.TryShowAdByZone(AdZone.DM_BATTLE_ENTER, false);
                }
                // Team and TeamPve share the TDM ad zones. Other modes show no ad.
                if (MapManager.Instance.Current.GameMode == QuaneRel.InGame.GameMode.Team || MapManager.Instance.Current.GameMode == QuaneRel.InGame.GameMode.TeamPve)
                {
                    _adManager.TryShowAdByZone(AdZone.TDM_BATTLE_ENTER, false);
                }
                // The go-to-map reminder is offered only after every tutorial is complete.
                if ( _tutorialDataHandler.AllTutorialCompleted)
                {
                    _smartTipHandler.TryShowGoToMapReminder();
                } 
            }
            else
            {
                if (MapManager.Instance.Current.GameMode == QuaneRel.InGame.GameMode.Deathmatch)
                {
                    _adManager.TryShowAdByZone(AdZone.DM_BATTLE_EXIT, false);
                }
                if (MapManager.Instance.Current.GameMode == QuaneRel.InGame.GameMode.Team || MapManager.Instance.Current.GameMode == QuaneRel.InGame.GameMode.TeamPve)
                {
                    _adManager.TryShowAdByZone(AdZone.TDM_BATTLE_EXIT, false);
                }
            }
		} 

        /// <summary>
        /// Read live from the network client's user entity on each access, so it is never cached
        /// here.
        /// </summary>
        public int CurrentPlayerLevel 
        {
            get
            { 
                return _networkManager.Client.User.DbEntity.Level;
            }
        }

        /// <summary>
        /// The properties marked Inject are filled after construction, so code that uses them, such
        /// as Initialize, must run after injection.
        /// </summary>
        [Inject]
        public DialogPopup DialogPopup { get; set; }
        [Inject]
        public InfoPanel InfoPanel { get; set; }
        /// <summary>
        /// Shared price object that CalculateTotalCost writes and Fight hands to the match handler.
        /// </summary>
        [Inject]
        public PriceEntity TotalCost { get; set; }

        [Inject]
        public AbilityTutorialManager TutorialManager { get; set; }

		/// <summary>
		/// Fixed sizes of the Slots and Cells collections that Initialize builds.
		/// </summary>
		private readonly int SLOT_COUNT = 3;
		private readonly int CELL_COUNT = 3;

        public Dictionary<int, ComplexAbilitySettings> AbilitySettings 
        { 
            get { return _abilitySettings; } 
        }

        /// <summary>
        /// Keyed from 1. Entry i holds the static slot price at list index i, so index 0 is not
        /// copied.
        /// </summary>
        readonly Dictionary<int, SlotPrice> _slotPrices = new Dictionary<int, SlotPrice>();
        /// <summary>
        /// Static ability settings of the selected hero's class, keyed by ability id, and rebuilt
        /// on each unlocked hero selection.
        /// </summary>
        Dictionary<int, ComplexAbilitySettings> _abilitySettings = new Dictionary<int, ComplexAbilitySettings>();
        /// <summary>
        /// The user's owned abilities for the selected hero's class, keyed by ability id. Lookups
        /// by an id outside this class throw KeyNotFoundException.
        /// </summary>
        Dictionary<int, UserAbility> _userAbilities = new Dictionary<int, UserAbility>();
       	private readonly Collection<AbilityCell> _privateCells = new Collection<AbilityCell>();
       	private readonly Collection<AbilitySlot> _privateSlots = new Collection<AbilitySlot>();
      	private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
      	public Collection<AbilityCell> Cells
      	{
      	    get { return _privateCells; }
      	}
       	public Collection<AbilitySlot> Slots
      	{
      	    get { return _privateSlots; }
      	}
		public Property<bool> VisibleProperty
      	{
      	    get { return _privateVisibleProperty; }
      	}
	    public bool Visible
		{
		    get { return VisibleProperty.GetValue(); }
		    set { VisibleProperty.SetValue(value, false); }
		}
      	
      	private readonly Property<bool> _privateMatchStartedProperty = new Property<bool>();
        public Property<bool> MatchStartedProperty
		{
		    get { return _privateMatchStartedProperty; }
		}
		public bool MatchStarted
		{
		    get { return MatchStartedProperty.GetValue(); }
		    set { MatchStartedProperty.SetValue(value, false); }
		}

      	/// <summary>
      	/// Starts as true.
      	/// </summary>
      	private readonly Property<bool> _privateBuyGrayscaleProperty = new Property<bool>(true);
        public Property<bool> BuyGrayscaleProperty
		{
		    get { return _privateBuyGrayscaleProperty; }
		}
		public bool BuyGrayscale
		{
		    get { return BuyGrayscaleProperty.GetValue(); }
		    set { BuyGrayscaleProperty.SetValue(value, false); }
		}

      	private readonly Property<bool> _privateIsCooperativeProperty = new Property<bool>();
        public Property<bool> IsCooperativeProperty
		{
		    get { return _privateIsCooperativeProperty; }
		}
		public bool IsCooperative
		{
		    get { return IsCooperativeProperty.GetValue(); }
		    set { IsCooperativeProperty.SetValue(value, false); }
		}
		
		/// <summary>
		/// Starts as true and is set to false when the match handler raises OnFight.
		/// </summary>
		private readonly Property<bool> _privateTouchEnabledProperty = new Property<bool>(true);
        public Property<bool> TouchEnabledProperty
		{
		    get { return _privateTouchEnabledProperty; }
		}
		public bool TouchEnabled
		{
		    get { return TouchEnabledProperty.GetValue(); }
		    set { TouchEnabledProperty.SetValue(value, false); }
		}
		
		private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
        public Property<Animator> AnimatorProperty
		{
		    get { return _privateAnimatorProperty; }
		}
		public Animator Animator
		{
		    get { return AnimatorProperty.GetValue(); }
		    set { AnimatorProperty.SetValue(value, false); }
		}

		/// <summary>
		/// True only while neither the ability info panel nor the slot purchaser panel is visible.
		/// </summary>
		private readonly Property<bool> _privateTapAbilityVisibleProperty = new Property<bool>();
        public Property<bool> TapAbilityVisibleProperty
		{
		    get { return _privateTapAbilityVisibleProperty; }
		}
		public bool TapAbilityVisible
		{
		    get { return TapAbilityVisibleProperty.GetValue(); }
		    set { TapAbilityVisibleProperty.SetValue(value, false); }
		}

        /// <summary>
        /// Raised with the ability id and the new equipped state, only after the server confirms
        /// the change.
        /// </summary>
        public event Action<int, bool> OnAbilityEquipped;

	    [Inject]
	    public FlushHandler FlushHandler { get; set; }

        /// <summary>
        /// Creates the fixed cells and slots with no ability, copies the slot prices, and
        /// subscribes the handlers that Dispose later removes. It reads InfoPanel and FlushHandler,
        /// so property injection must already be done.
        /// </summary>
        public void Initialize() 
        {
            for(int i = 0; i < CELL_COUNT; i++)
            {
                Cells.Add(new AbilityCell(null, null, this));
            }
            for(int i = 0; i < SLOT_COUNT; i++)
            {
                Slots.Add(new AbilitySlot(this));
            }
            for(int i = 1; i < _networkManager.Client.StaticData.SlotPrices.Count; i++)
            {
                _slotPrices.Add(i, _networkManager.Client.StaticData.SlotPrices[i]);
            }
            FlushHandler.AddFlushable(this);
            _heroSelector.OnHeroSelected += heroSelector_OnHeroSelected;
            Slots.OnSelectionChange += slots_OnSelectionChange;
            StartMatchHandler.OnFight += startMatchHandler_OnFight;
            // Both info panels share one handler, so hiding one panel while the other is still
            // open keeps TapAbilityVisible false.
            InfoPanel.AbilityInfo.VisibleProperty.OnChange += infoPanel_AbilityInfo_SlotPurchaserInfo_VisibleProperty_OnChange;
            InfoPanel.SlotPurchaserInfo.VisibleProperty.OnChange += infoPanel_AbilityInfo_SlotPurchaserInfo_VisibleProperty_OnChange;
        }
        
        void startMatchHandler_OnFight()
        {
            TouchEnabled = false;  
        }
        
        void infoPanel_AbilityInfo_SlotPurchaserInfo_VisibleProperty_OnChange()
        {
            TapAbilityVisible = !InfoPanel.AbilityInfo.Visible && !InfoPanel.SlotPurchaserInfo.Visible;
        }
	
		/// <summary>
		/// Mirrors the slot selection onto the cells by selecting the first cell whose ability id
		/// matches the selected slot's. An empty or missing selection leaves the cell selection
		/// unchanged.
		/// </summary>
		void slots_OnSelectionChange()
		{
		    if(Slots.SelectedItem == null || Slots.SelectedItem.AbilitySettings == null)
		    {
		        return;
		    }

		    foreach(AbilityCell cell in Cells.Items)
		    {
		        if(cell.AbilitySettings != null && cell.AbilitySettings.DbEntity.Id == Slots.SelectedItem.AbilitySettings.DbEntity.Id)
		        {
		            Cells.SelectItem(cell.Index);
		            
		            Logger.Log("Select cell, index = " + cell.Index);
		            break;
		        }            
		    }
		}

		/// <summary>
		/// Throws KeyNotFoundException when the id is not an owned ability of the selected hero's
		/// class.
		/// </summary>
		public UserAbility GetUserAbilityByEntityId(int entityId)
		{
			return _userAbilities[entityId];
		}

        IdleHero _selectedHero;
        public IdleHero SelectedHero
        {
            get { return _selectedHero; }
        }

		/// <summary>
		/// The hero is stored even when locked, but a locked hero returns early, so the slots,
		/// cells and price from the previous hero stay in place.
		/// </summary>
		void heroSelector_OnHeroSelected(IdleHero hero) 
		{
		    _selectedHero = hero;
		    
		    Logger.Log("selectedHero = " + _selectedHero.Name);
		    if(!_selectedHero.Unlocked)
		    {
		        return;
		    }
		    
		    // Duplicate ids are logged and only the first entry is kept, in both this loop and the
		    // owned-abilities loop below.
		    _abilitySettings.Clear();
			foreach(var pair in _networkManager.Client.StaticData.Abilities)
		    {
		        if(pair.Value.DbEntity.Class.Id == hero.Character.PublicInfo.ClassId)
		        {
					if(!_abilitySettings.ContainsKey(pair.Value.DbEntity.Id))
					{
		        		_abilitySettings.Add(pair.Value.DbEntity.Id, pair.Value);
					}
					else
					{
                        Debug.LogError("ability dictionary has key " + pair.Value.DbEntity.Id);
					}
		        }
		    }
		    
			_userAbilities.Clear();
			foreach(UserAbility item in _networkManager.Client.User.DbEntity.Abilities)
			{
			    // Every owned ability must exist in the static ability table, because the lookup
			    // throws otherwise.
			    Ability itemAbility = _networkManager.Client.StaticData.Abilities[item.AbilityId.Value].DbEntity;
			    if(itemAbility.Class.Id == hero.Character.PublicInfo.ClassId)
			    {
					if(!_userAbilities.ContainsKey(itemAbility.Id))
					{
		        		_userAbilities.Add(itemAbility.Id, item);
					}
					else
					{
                        Debug.LogError("user ability dictionary has key " + itemAbility.Id);
					}
			    }
			}
			
			Logger.Log("_userAbilities.Count = " + _userAbilities.Count);
			foreach(var pair in _userAbilities)
			{
			    Ability itemAbility = _networkManager.Client.StaticData.Abilities[pair.Key].DbEntity;
			    Logger.Log("ability " + itemAbility.Name);
			}
		    
		    // Order matters. Both configure steps read the dictionaries built above, and selecting
		    // slot 0 raises the slot selection handler, which searches the cells, so the cells
		    // must already hold the new abilities.
		    ConfigureSlots(hero);
		    ConfigureAbilityCells(hero);

			InfoPanel.AbilityInfo.ReloadAbilitySettings();
		    
		    Slots.SelectItem(0);

		    CalculateTotalCost(hero.Character);
		    TapAbilityVisible = !InfoPanel.AbilityInfo.Visible && !InfoPanel.SlotPurchaserInfo.Visible;
		} 
		
		/// <summary>
		/// Returns the number of entries in the static slot price list. ConfigureSlots treats slot
		/// i as unlocked when i is below this count.
		/// </summary>
		public int SlotsUnlocked
		{
		    get 
		    {
				return _networkManager.Client.StaticData.SlotPrices.Count;
		    }
		}

		/// <summary>
		/// Only equipped (IsSelected) owned abilities are placed, in dictionary enumeration order.
		/// Locked slots keep whatever ability settings they already had.
		/// </summary>
		void ConfigureSlots(IdleHero hero)
		{
		    var selectedAbilities = _userAbilities.Values.Where(ua => ua.IsSelected);

		    Queue<UserAbility> uniqueItems = new Queue<UserAbility>(selectedAbilities);

            // The first N unlocked slots receive the N equipped abilities. Only the slots after
            // them are cleared. For example, two equipped abilities and three unlocked slots fill
            // slots 0 and 1 and set slot 2 to empty.
            int skipFirstAbilitiesCount = uniqueItems.Count;

			for(int i=0;i<Slots.Count;i++)
			{
				AbilitySlot slot = Slots.GetItem(i);
				slot.Index = i;
			    // For example, with two slot prices, slots 0 and 1 are unlocked and slot 2 is
			    // locked.
			    slot.Unlocked = (i < SlotsUnlocked);
			    // Requirement slots are numbered from 1, so slot i matches the requirement whose
			    // slot number is i + 1. When none matches, the error is logged and
			    // RequiredPlayerLevel keeps its earlier value.
			    SlotUnlockRequirements requirements = _selectedHero.Character.PublicInfo.Class.SlotsRequirements.ToList().Find(r => r.SlotPrice.Slot == (i + 1));

			    if(requirements != null)
			    {
			        slot.RequiredPlayerLevel = requirements.MinPlayerLevel;
			    }
			    else
			    {
                    Logger.Log<AbilityLibrary>(Logger.Level.Error, "requirements is null for " + _selectedHero.Name);
			    }
			    Logger.Log<AbilityLibrary>("ConfigureSlots -> i = " + i + ", slot.Unlocked = " + slot.Unlocked);
			    
			    if(slot.Unlocked)
			    {
			        // Each of these slots receives the next equipped ability from the queue.
			        if(i < skipFirstAbilitiesCount)
			        {
						Logger.Log("Set ability " + _abilitySettings[uniqueItems.Peek().AbilityId.Value].DbEntity.Name + " in slot " + i);
						// An equipped ability missing from _abilitySettings throws
						// KeyNotFoundException here.
						slot.SetAbilitySettings(_abilitySettings[uniqueItems.Dequeue().AbilityId.Value], false);
			        }
			        else
			        {
			            Logger.Log("Slot set to null");
						slot.SetAbilitySettings(null, false);
			        }
			    }
			}

		}

		/// <summary>
		/// Sorts the class's abilities by required class level, lowest first, and writes them into
		/// cells by position. Owned abilities fill a cell and unowned ones leave it empty. With
		/// five class abilities and three cells, only the three lowest-level abilities are
		/// considered.
		/// </summary>
		void ConfigureAbilityCells(IdleHero hero)
		{
			int selectedAbilitiesCount = AbilitySettings.Count;
			List<ComplexAbilitySettings> settingList = AbilitySettings.Values.ToList();

		    settingList.Sort(delegate(ComplexAbilitySettings s1, ComplexAbilitySettings s2) 
		    { 
		        return s1.DbEntity.RequiresClassLevel.CompareTo(s2.DbEntity.RequiresClassLevel);
		    });

		    for(int i=0;i<selectedAbilitiesCount;i++)
			{
				ComplexAbilitySettings item = settingList[i];
				if(_userAbilities.ContainsKey(item.DbEntity.Id))
				{
				    // A new cell is built with the settings and the owned ability, and its
				    // contents are copied into the existing cell i, so the Cells collection keeps
				    // the same objects.
				    AbilityCell abilityCell = new AbilityCell(item, _userAbilities[item.DbEntity.Id], this);
				    abilityCell.Index = i;

                    if (Cells.ItemsCount > i)
                    {
                        var cell = Cells.GetItem(i);
						cell.SetNewAbilityCell(abilityCell);
                    }
				}
				else if (Cells.ItemsCount > i)
				{
					AbilityCell emptyCell = Cells.GetItem(i);
					emptyCell.Index = i;
					emptyCell.SetNewAbilityCell(new AbilityCell(null, null, this));
				}
			}

			// Clears the cells past the number of class abilities. For example, with two abilities
			// and three cells, cell 2 is emptied here.
			for(int i=selectedAbilitiesCount;i<Cells.Count;i++)
			{
				AbilityCell abilityCell = Cells.GetItem(i);
				abilityCell.Index = i;
				abilityCell.SetNewAbilityCell(new AbilityCell(null, null, this));
			}

		}

		/// <summary>
		/// Linear scan over the slots comparing ability ids, and empty slots are skipped.
		/// </summary>
		public bool AbilityIsInSlot(Ability ability)
		{
		    foreach(AbilitySlot slot in Slots.Items)
		    {
		        if(slot.AbilitySettings != null && slot.AbilitySettings.DbEntity.Id == ability.Id)
		        {
		            return true;
		        }
		    }
		    return false;
		}

        /// <summary>
        /// Prices default to zero and stay zero when no map info matches the current map's name.
        /// The map info only gates the call and is not passed on. When a character is given, the
        /// cost is computed for that character. After an equip confirmation the method is called
        /// without one.
        /// </summary>
        public void CalculateTotalCost(Character character = null)
        {
            int potionPrice = 0;
            int coinPrice = 0;
            int crystalPrice = 0;
			GameMapPublicInfo gameMapInfo = _networkManager.Client.StaticData.MapInfos.ToList().Find(m => m.Name.Equals(MapManager.Instance.Current.Name));
            if(gameMapInfo != null)
            {
                if (character == null)
                {
                    _networkManager.Client.StaticData.GameBalance.CalculateMatchCosts(
                        _networkManager.Client.StaticData,
                        _networkManager.Client.User,
                        utcNow: _networkManager.Client.ServerUtcNow,
                        potions: out potionPrice,
                        coins: out coinPrice,
                        gold: out crystalPrice);
                }
                else
                {
                    _networkManager.Client.StaticData.GameBalance.CalculateMatchCosts(
                            _networkManager.Client.StaticData,
                            _networkManager.Client.User,
                            character: character,
                            utcNow: _networkManager.Client.ServerUtcNow,
                            potions: out potionPrice,
                            coins: out coinPrice,
                            gold: out crystalPrice);
                }
            }
            else
            {
                Logger.Log<AbilityLibrary>("CalculateTotalCost ->, MapInfo = null, MapManager.Instance.Current.Name = " + MapManager.Instance.Current.Name);
            }
            
            // Written even when the lookup failed, so TotalCost then shows zero for every
            // currency.
            TotalCost.PotionPrice = potionPrice;
            TotalCost.CoinPrice = coinPrice;
            TotalCost.CrystalPrice = crystalPrice;
			UnityEngine.Debug.Log("AbilityLibrary -> CalculateTotalCost, Total cost. Coins = " + TotalCost.CoinPrice + ", Crystals = " + TotalCost.CrystalPrice);
        }

     	/// <summary>
     	/// Throws KeyNotFoundException when the id is not an owned ability of the selected hero's
     	/// class. The cells are updated before the request is sent.
     	/// </summary>
     	public void SetAbilityEquippedById(int abilityId, bool equipped)
     	{
			UserAbility userAbility = _userAbilities[abilityId];
			Ability ability = _networkManager.Client.StaticData.Abilities[abilityId].DbEntity;

			Logger.Log<AbilityLibrary>("Try set ability equipped " + equipped + ", " + ability.Name);

			ReloadCells(abilityId, equipped);
            
            if(equipped)
            {
                // The event label combines the selected cell position, counted from 1, with the
                // ability name. For example, cell index 0 and an ability named X give
                // "ability1_X".
                FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("ability" + (Cells.SelectedIndex + 1) +"_" + ability.Name);
                FuseboxxManager.Instance.EventHadnler.SetCurrentBattleAbilityHeroParameter(Cells.SelectedItem.AbilitySettings.DbEntity);
            }
            else
            {
                FuseboxxManager.Instance.EventHadnler.SetCurrentBattleHeroParameter(SelectedHero);
            }
			try 
			{
				// The result arrives through the OnReceived callback. Only a true result
				// recomputes the price and raises OnAbilityEquipped.
				_networkManager.Client.MasterService.SetAbilityEquipped(userAbility, equipped).OnReceived += delegate(IOperationResult<bool> res) 
				{
					if(res.Result == true)
					{
						Logger.Log<AbilityLibrary>("Set ability equipped  = " + equipped + ", " + ability.Name + " successfull");

						CalculateTotalCost();
						if(OnAbilityEquipped != null)
							OnAbilityEquipped(abilityId, equipped);
					}
					else
					{
						Logger.Log<AbilityLibrary>(Logger.Level.Error, "Set ability equipped failed, " + ability.Name + " (E4401)");
					}
				};
			} 
			catch (Exception ex) 
			{
				Logger.Log<AbilityLibrary>(Logger.Level.Error, "Set ability equipped failed, " + ability.Name + " " + ex);
			}
     	}

        /// <summary>
        /// Changes the IsSelected flag of the first cell owning the ability, then has that cell
        /// re-check its equip state. If no cell matches, nothing changes.
        /// </summary>
        void ReloadCells(int abilityId, bool equipped)
        {
            foreach (AbilityCell item in Cells.Items)
            {
                if (item.UserAbility != null && item.UserAbility.AbilityId.Value == abilityId)
                {
                    item.UserAbility.IsSelected = equipped;
                    item.CheckEquip();
                    break;
                }
            }
        }
        
        public void SetAbilityDoubledById(int abilityId, bool doubled, Action successor)
        {
            UserAbility userAbility = _userAbilities[abilityId];
            Ability ability = _networkManager.Client.StaticData.Abilities[abilityId].DbEntity;

            Logger.Log<AbilityLibrary>("Try set ability doubled " + ability.Name);
        }

        bool _slotIsActivating = false;
        
        /// <summary>
        /// The _slotIsActivating flag makes repeat calls return at once while it is true. The first
        /// call also turns on network updates.
        /// </summary>
        public void ActivateSlot()
        {
            if(_slotIsActivating)
            {
                return;
            }
            _slotIsActivating = true;
            _networkManager.EnableUpdate = true;
            Logger.Log<AbilityLibrary>("ActivateSlot -> Character " + _selectedHero.Name + ", current slots unlocked = " + SlotsUnlocked);
        }
        
	    [Inject]
	    public StartMatchHandler StartMatchHandler { get; set; }

	    /// <summary>
	    /// Reports the coin total as spending, both overall and under a rank label such as "Rank7"
	    /// for a level 7 player, then starts the match with the shared TotalCost.
	    /// </summary>
	    public void Fight()
	    {
			var sum = 0;
            FuseboxxManager.Instance.EventHadnler.RegisterRegularEvent("Spend Coins", "Target Area", "Ability", "Transaction Amount (Coins)", TotalCost.CoinPrice);
            FuseboxxManager.Instance.EventHadnler.RegisterRegularEvent("Spend Gems", "Target Area", "Enhance Ability", "Transaction Amount (Gems)",sum);
            var rankEvent = "Rank" + _networkManager.Client.User.DbEntity.Level;
            FuseboxxManager.Instance.EventHadnler.RegisterRegularEvent("Spend Coins by Rank", rankEvent, "Ability", "Transaction Amount (Coins)", TotalCost.CoinPrice);
            FuseboxxManager.Instance.EventHadnler.RegisterRegularEvent("Spend Gems by Rank", rankEvent, "Enhance Ability", "Transaction Amount (Gems)", sum);

			FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("fight");
            StartMatchHandler.Fight(TotalCost);
	    }

		/// <summary>
		/// Throws KeyNotFoundException for an id that is not in the static ability table.
		/// </summary>
		public Ability GetAbilityById(int abilityId)
		{
			return _networkManager.Client.StaticData.Abilities[abilityId].DbEntity;
        }
        
        /// <summary>
        /// Resets the per-hero state and destroys and removes every cell and slot, so the
        /// collections are empty afterwards. Event subscriptions are left for Dispose to remove.
        /// </summary>
        public void Flush() 
		{
			_selectedHero = null;
            InfoPanel.Dispose();
			InfoPanel.AbilityInfo.Dispose();
			InfoPanel.SlotPurchaserInfo.Dispose();
            _abilitySettings.Clear();
            _userAbilities.Clear();
			foreach (var cell in Cells.Items)
			{
				cell.Destroy();
			}
			foreach (var slot in Slots.Items)
			{
				slot.Destroy();
			}
			Cells.Clear ();
			Slots.Clear ();
			TutorialManager = null;
		}

		/// <summary>
		/// Removes each handler added in the constructor and Initialize. It uses the injected
		/// InfoPanel and StartMatchHandler, so these must still be set when it runs.
		/// </summary>
		public void Dispose()
		{
			InfoPanel.AbilityInfo.VisibleProperty.OnChange -= infoPanel_AbilityInfo_SlotPurchaserInfo_VisibleProperty_OnChange;
			InfoPanel.SlotPurchaserInfo.VisibleProperty.OnChange -= infoPanel_AbilityInfo_SlotPurchaserInfo_VisibleProperty_OnChange;
			StartMatchHandler.OnFight -= startMatchHandler_OnFight;
			VisibleProperty.OnChange -= visibleProperty_OnChange;
			_heroSelector.OnHeroSelected -= heroSelector_OnHeroSelected;
			Slots.OnSelectionChange -= slots_OnSelectionChange;
		}
    }

    /// <summary>
    /// Holds a match price in three currencies as observable properties, so bound views update when
    /// CalculateTotalCost writes new values.
    /// </summary>
    public class PriceEntity
    {
        public PriceEntity() { }

		private readonly Property<int> _privatePotionPriceProperty = new Property<int>();
		public Property<int> PotionPriceProperty
		{
		    get { return _privatePotionPriceProperty; }
		}
		public int PotionPrice
		{
		    get { return PotionPriceProperty.GetValue(); }
		    set { PotionPriceProperty.SetValue(value, false); }
		}
		
		private readonly Property<int> _privateCoinPriceProperty = new Property<int>();
		public Property<int> CoinPriceProperty
		{
		    get { return _privateCoinPriceProperty; }
		}
		public int CoinPrice
		{
		    get { return CoinPriceProperty.GetValue(); }
		    set { CoinPriceProperty.SetValue(value, false); }
		}
		
		private readonly Property<int> _privateCrystalPriceProperty = new Property<int>();
		public Property<int> CrystalPriceProperty
		{
		    get { return _privateCrystalPriceProperty; }
		}
		public int CrystalPrice
		{
		    get { return CrystalPriceProperty.GetValue(); }
		    set { CrystalPriceProperty.SetValue(value, false); }
		}

        /// <summary>
        /// Text form used in log output, listing all three prices.
        /// </summary>
        public override string ToString()
        {
            return string.Format("[PriceEntity: PotionPrice={0}, CoinPrice={1}, CrystalPrice={2}]", PotionPrice, CoinPrice, CrystalPrice);
        }
    }
}
