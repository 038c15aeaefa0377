/*
 * Drives the badge editor screen, where the three parts of a custom badge (base, ornament and
 * blazon) are chosen and coloured. Initialize builds a working CustomBadgeContext and fills one
 * selectable list per part from the badge repository, then wires the colour picker and the
 * tab-visibility properties to handlers. The Show* methods switch the active tab; the BadgePart
 * they set decides which part of CustomBadge later colour-picker events write into. Back either
 * leaves the editor, raising OnCustomBadgeCreated, or, while the colour picker is open, returns to
 * the tab of the current part. Dispose detaches the handlers that Initialize attached.
 */
using System;
using EZData;
using QuaneRel.Db.Model.Entities.Static;
using Ninject;
using UnityEngine;
using UnityClient;
using SimpleLogger;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges;
using Logger = SimpleLogger.Logger;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer
{
	/// <summary>
	/// Selects which part of CustomBadge the colour-picker events write into and which tab Back
	/// returns to.
	/// </summary>
	public enum BadgePart
	{
		Base,
		Ornament,
		Blazon
	}

	public class CustomBadgeScreenContext : EZData.Context, IInitializable, IDisposable
	{
		public CustomBadgeContext CustomBadge
		{
			get;
			private set;
		}

		private readonly Property<bool> _privateBasesVisibleProperty = new Property<bool>();

		public Property<bool> BasesVisibleProperty
		{
			get
			{
				return this._privateBasesVisibleProperty;
			}
		}

		public bool BasesVisible
		{
			get
			{
				return this.BasesVisibleProperty.GetValue();
			}
			set
			{
				this.BasesVisibleProperty.SetValue(value, false);
			}
		}

		private readonly Property<bool> _privateOrnamentsVisibleProperty = new Property<bool>();

		public Property<bool> OrnamentsVisibleProperty
		{
			get
			{
				return this._privateOrnamentsVisibleProperty;
			}
		}

		public bool OrnamentsVisible
		{
			get
			{
				return this.OrnamentsVisibleProperty.GetValue();
			}
			set
			{
				this.OrnamentsVisibleProperty.SetValue(value, false);
			}
		}

		private readonly Property<bool> _privateBlazonsVisibleProperty = new Property<bool>();

		public Property<bool> BlazonsVisibleProperty
		{
			get
			{
				return this._privateBlazonsVisibleProperty;
			}
		}

		public bool BlazonsVisible
		{
			get
			{
				return this.BlazonsVisibleProperty.GetValue();
			}
			set
			{
				this.BlazonsVisibleProperty.SetValue(value, false);
			}
		}

		private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

		public Property<bool> VisibleProperty
		{
			get
			{
				return this._privateVisibleProperty;
			}
		}

		public bool Visible
		{
			get
			{
				return this.VisibleProperty.GetValue();
			}
			set
			{
				this.VisibleProperty.SetValue(value, false);
			}
		}

		private readonly Collection<BaseContext> _privateBases = new Collection<BaseContext>();

		public Collection<BaseContext> Bases
		{
			get
			{
				return this._privateBases;
			}
		}

		private readonly Collection<OrnamentContext> _privateOrnaments = new Collection<OrnamentContext>();

		public Collection<OrnamentContext> Ornaments
		{
			get
			{
				return this._privateOrnaments;
			}
		}

		private readonly Collection<BlazonContext> _privateBlazons = new Collection<BlazonContext>();

		public Collection<BlazonContext> Blazons
		{
			get
			{
				return this._privateBlazons;
			}
		}

		/// <summary>
		/// Holds "Base", "Ornament" or "Blazon"; only the matching Show* method sets each value.
		/// </summary>
		private readonly Property<string> _privateSwitcherStateProperty = new Property<string>();

		public Property<string> SwitcherStateProperty
		{
			get
			{
				return this._privateSwitcherStateProperty;
			}
		}

		public string SwitcherState
		{
			get
			{
				return this.SwitcherStateProperty.GetValue();
			}
			set
			{
				this.SwitcherStateProperty.SetValue(value, false);
			}
		}

		private readonly Property<BadgePart> _privateBadgePartProperty = new Property<BadgePart>();

		public Property<BadgePart> BadgePartProperty
		{
			get
			{
				return this._privateBadgePartProperty;
			}
		}

		public BadgePart BadgePart
		{
			get
			{
				return this.BadgePartProperty.GetValue();
			}
			set
			{
				this.BadgePartProperty.SetValue(value, false);
			}
		}

		[Inject]
		public BadgeScreenContext BadgeScreenContext { get; set; }

		[Inject]
		public BadgeColorPicker ColorPicker { get; set; }

		private readonly BadgesRepository _badgesRepo;
		private readonly INetworkManager _networkManager;
		/// <summary>
		/// Only Show assigns this field, always to BasesVisibleProperty.
		/// </summary>
		private Property<bool> _currentVisible;

		public CustomBadgeScreenContext(INetworkManager networkManager) : base()
		{
			this._networkManager = networkManager;

			// The repository comes from a Unity Resources asset path, so every list built in
			// Initialize comes from that asset and not from the network manager.
			this._badgesRepo = (BadgesRepository)Resources.Load("UI/OrdenBadges/BadgesRepo", typeof(BadgesRepository));
		}

		/// <summary>
		/// BadgeScreenContext and ColorPicker must already be injected before this runs, because
		/// both are read here.
		/// </summary>
		public void Initialize()
		{
			CustomBadge = new CustomBadgeContext(new Badge())
			{
				Base = new BaseContext(),
				Ornament = new OrnamentContext(),
				Blazon = new BlazonContext()
			};
			// BadgeContext.Copy is given the new working badge and the badge held by the badge
			// screen's SelectBadge context.
			BadgeContext.Copy(CustomBadge, this.BadgeScreenContext.SelectBadge.CustomBadge);

			foreach (Base badgeBase in this._badgesRepo.GetAllBases())
			{
				BaseContext baseContext = new BaseContext
				{
					CustomBadge = CustomBadge,
					BadgeScreen = this
				};
				baseContext.Configure(badgeBase);

				// An item starts selected when it matches the part the working badge already
				// holds, so the current choice shows as highlighted.
				baseContext.Selected = baseContext.IsEqualTo(CustomBadge.Base);
				// Index stores the position that Add returns, so each item knows its place in its
				// list.
				baseContext.Index = Bases.Add(baseContext);
			}

			foreach (Ornament ornament in this._badgesRepo.GetAllOrnaments())
			{
				OrnamentContext ornamentContext = new OrnamentContext
				{
					CustomBadge = CustomBadge,
					BadgeScreen = this
				};
				ornamentContext.Configure(ornament);

				ornamentContext.Selected = ornamentContext.IsEqualTo(CustomBadge.Ornament);
				ornamentContext.Index = Ornaments.Add(ornamentContext);

			}

			foreach (Blazon blazon in this._badgesRepo.GetAllBlazons())
			{
				BlazonContext blazonContext = new BlazonContext
				{
					CustomBadge = CustomBadge,
					BadgeScreen = this
				};
				blazonContext.Configure(blazon);

				blazonContext.Selected = blazonContext.IsEqualTo(CustomBadge.Blazon);
				blazonContext.Index = Blazons.Add(blazonContext);
			}

			Logger.Log("bases count  = " + Bases.Count);
			Logger.Log("ornaments count  = " + Ornaments.Count);
			Logger.Log("blazons count  = " + Blazons.Count);

			// Both colour events are routed by BadgePart; they are removed again in Dispose.
			this.ColorPicker.OnPrimaryColorSelected += ColorPicker_OnPrimaryColorSelected;
			this.ColorPicker.OnSecondaryColorSelected += ColorPicker_OnSecondaryColorSelected;

			// Each tab handler reacts only when its tab turns visible and does nothing when it is
			// hidden.
			BasesVisibleProperty.OnChange += OnBasesVisible;
			OrnamentsVisibleProperty.OnChange += OnOrnamentsVisible;
			BlazonsVisibleProperty.OnChange += OnBlazonsVisible;
		}

		private void visibleProperty_OnChange()
		{
			if (BasesVisible)
				FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Emblem_clan_create_tab_base);
		}

		private void OnBasesVisible()
		{
			if (BasesVisible)
				FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Emblem_clan_create_tab_base);
		}

		private void OnOrnamentsVisible()
		{
			if (OrnamentsVisible)
				FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Emblem_clan_create_tab_ornament);
		}

		private void OnBlazonsVisible()
		{
			if (BlazonsVisible)
				FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Emblem_clan_create_tab_blazon);
		}

		/// <summary>
		/// A primary colour goes to the base's first pattern colour, or to the single colour of the
		/// ornament or blazon.
		/// </summary>
		private void ColorPicker_OnPrimaryColorSelected(Color color)
		{
			switch (BadgePart)
			{
				case BadgePart.Base:
					CustomBadge.Base.ColorPattern1 = color;

					break;
				case BadgePart.Ornament:
					CustomBadge.Ornament.Color = color;
					break;
				case BadgePart.Blazon:
					CustomBadge.Blazon.Color = color;
					break;
			}

			Logger.Log();
		}

		/// <summary>
		/// Only the base has a second colour; for an ornament or blazon this handler changes
		/// nothing.
		/// </summary>
		private void ColorPicker_OnSecondaryColorSelected(Color color)
		{
			switch (BadgePart)
			{
				case BadgePart.Base:
					CustomBadge.Base.ColorPattern2 = color;
					break;
			}

			Logger.Log();
		}

		/// <summary>
		/// Only sets bases visible, without ShowBases' updates to SwitcherState, BadgePart or the
		/// colour picker.
		/// </summary>
		public void Show()
		{
			_currentVisible = BasesVisibleProperty;
			_currentVisible.SetValue(true, false);
		}

		/// <summary>
		/// Switches to the base tab: it closes the picker and loads both base pattern colours into
		/// it, so later colour events update the base.
		/// </summary>
		public void ShowBases()
		{
			SwitcherState = "Base";
			BadgePart = BadgePart.Base;
			BasesVisible = true;
			OrnamentsVisible = false;
			BlazonsVisible = false;
			ColorPicker.SecondaryColor.Visible = true;
			ColorPicker.Close();
			ColorPicker.PrimaryColor.Value = CustomBadge.Base.ColorPattern1;
			ColorPicker.SecondaryColor.Value = CustomBadge.Base.ColorPattern2;
			ColorPicker.PrimaryColor.Visible = true;
			ColorPicker.SecondaryColor.Visible = true;

			Logger.Log();
		}

		/// <summary>
		/// Same as ShowBases, but for the ornament: only the primary colour is shown and loaded.
		/// </summary>
		public void ShowOrnaments()
		{
			SwitcherState = "Ornament";
			BadgePart = BadgePart.Ornament;
			BasesVisible = false;
			OrnamentsVisible = true;
			BlazonsVisible = false;
			ColorPicker.SecondaryColor.Visible = false;
			ColorPicker.Close();
			ColorPicker.PrimaryColor.Value = CustomBadge.Ornament.Color;
			ColorPicker.PrimaryColor.Visible = true;
			ColorPicker.SecondaryColor.Visible = false;

			Logger.Log();
		}

		public void ShowBlazons()
		{
			SwitcherState = "Blazon";
			BadgePart = BadgePart.Blazon;
			BasesVisible = false;
			OrnamentsVisible = false;
			BlazonsVisible = true;
			ColorPicker.SecondaryColor.Visible = false;
			ColorPicker.Close();
			ColorPicker.PrimaryColor.Value = CustomBadge.Blazon.Color;
			ColorPicker.PrimaryColor.Visible = true;
			ColorPicker.SecondaryColor.Visible = false;

			Logger.Log();
		}

		/// <summary>
		/// Hides all three part lists while the picker is open; Back then sees ColorPicker.Visible
		/// and restores the tab for the current BadgePart.
		/// </summary>
		public void OpenPrimaryColors()
		{
			ColorPicker.OpenPrimaryColor();
			BasesVisible = false;
			OrnamentsVisible = false;
			BlazonsVisible = false;
			ColorPicker.Visible = true;

			Logger.Log();
		}

		public void OpenSecondaryColors()
		{
			ColorPicker.OpenSecondaryColor();
			BasesVisible = false;
			OrnamentsVisible = false;
			BlazonsVisible = false;
			ColorPicker.Visible = true;

			Logger.Log();
		}

		/// <summary>
		/// Clears the selection on every base item; the ornament and blazon versions below do the
		/// same for their lists.
		/// </summary>
		public void DeSelectBases()
		{
			foreach (var baseContext in Bases.Items)
			{
				baseContext.DeSelect();
			}
		}

		public void DeSelectOrnaments()
		{
			foreach (var ornamentContext in Ornaments.Items)
			{
				ornamentContext.DeSelect();
			}
		}

		public void DeSelectBlazon()
		{
			foreach (var blazonContext in Blazons.Items)
			{
				blazonContext.DeSelect();
			}
		}

		/// <summary>
		/// Raised by Back with the working badge, after SynchContextToBadge has run.
		/// </summary>
		public event Action<CustomBadgeContext> OnCustomBadgeCreated;

		public void Back()
		{
			FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("back_emblem");
			FuseboxxManager.Instance.EventHadnler.SetCurrentParameter(UIParameter.Emblem_clan_choose);
			// With the picker closed this leaves the editor; with it open the step only returns to
			// the part's tab, which closes the picker through ColorPicker.Close.
			if (!ColorPicker.Visible)
			{
				BadgeScreenContext.ShowPresets();
				// The sync runs before the event, so subscribers get the badge with its context
				// values already applied.
				this.CustomBadge.SynchContextToBadge();
				if(OnCustomBadgeCreated != null)
					OnCustomBadgeCreated(CustomBadge);
			}
			else
			{
				switch (BadgePart)
				{
					case BadgePart.Base:
						ShowBases();
						break;
					case BadgePart.Ornament:
						ShowOrnaments();
						break;
					case BadgePart.Blazon:
						ShowBlazons();
						break;
				}
			}
		}

		public void Dispose()
		{
			this.VisibleProperty.OnChange -= visibleProperty_OnChange;
			this.ColorPicker.OnPrimaryColorSelected -= ColorPicker_OnPrimaryColorSelected;
			this.ColorPicker.OnSecondaryColorSelected -= ColorPicker_OnSecondaryColorSelected;

			BasesVisibleProperty.OnChange -= OnBasesVisible;
			OrnamentsVisibleProperty.OnChange -= OnOrnamentsVisible;
			BlazonsVisibleProperty.OnChange -= OnBlazonsVisible;
		}
	}
}
