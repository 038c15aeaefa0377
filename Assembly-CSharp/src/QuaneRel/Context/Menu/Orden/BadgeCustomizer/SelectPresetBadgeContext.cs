/*
 * Builds the list of guild badges to choose from: a custom entry first, then one entry for each
 * preset in the static data. The constructor makes the custom entry; it is a badge decoded from
 * the guild's stored data when the guild uses no preset, and PresetBadgeContext.Custom otherwise.
 * Initialize adds the entries and marks the guild's current preset as selected. ChooseBadge passes
 * a pick to OnBadgeChosen subscribers.
 */
using EZData;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges;
using QuaneRel.Db.Model.Entities.Static;
using Ninject;
using System;
using UnityEngine;
using UnityClient;
using UnityClient.UI;

namespace QuaneRel.Context.Menu.Orden.BadgeCustomizer
{
	public class SelectPresetBadgeContext : EZData.Context, IInitializable
	{
		private readonly Collection<PresetBadgeContext> _privateBadges = new Collection<PresetBadgeContext>();
		public Collection<PresetBadgeContext> Badges
		{
			get
			{
				return this._privateBadges;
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

		[Inject]
		public IWindowsHandler WindowsHandler { get; set; }

		public event Action<PresetBadgeContext> OnBadgeChosen;
		private BadgeSerializer _badgeSerializer = new BadgeSerializer();
		private BadgeDeserializer _badgeDeserializer = new BadgeDeserializer();

		private readonly INetworkManager _networkManager;
		private readonly IKernel _kernel;

		public SelectPresetBadgeContext(INetworkManager networkManager, IKernel kernel)
		{
			this._networkManager = networkManager;
			_kernel = kernel;
			// Must run after _networkManager is assigned, since LoadCustomBagde reads guild state
			// through it.
			CustomBadge = LoadCustomBagde();
		}

		public void Initialize()
		{
			int presetBadgesCount = _networkManager.Client.StaticData.GuildBadgePresets.Count;
			// Stays -1 when the player has no guild or the guild has no preset id, so no preset is
			// pre-selected unless some preset's Id is -1.
			int presetBadgeId = -1;
			if (_networkManager.Client.MasterService.GuildService.InGuild && _networkManager.Client.MasterService.GuildService.Guild.GuildBadgePresetInfoId != null)
			{
				presetBadgeId = _networkManager.Client.MasterService.GuildService.Guild.GuildBadgePresetInfoId.Value;
			}
			
			// The custom entry is added first, so it takes index 0 and the presets follow it.
			CustomBadge.Index = Badges.Add(CustomBadge);

			for (int index = 0; index < presetBadgesCount; index++)
			{
				// Presets are read by key index + 1, so a count of 3 reads keys 1, 2 and 3.
				GuildBadgePresetInfo badgePresetInfo = _networkManager.Client.StaticData.GuildBadgePresets[index + 1];
				PresetBadgeContext badge = CreatePresetBadge(badgePresetInfo);
				badge.Index = Badges.Add(badge);

				if (badge.Info.Id == presetBadgeId)
					badge.Selected = true;
			}

			// When the screen is hidden, subscribers learn of the already selected badge here; no
			// choice by the user is needed.
			if(!Visible && Badges.SelectedItem != null && OnBadgeChosen != null)
				OnBadgeChosen(Badges.SelectedItem);
		}

		private PresetBadgeContext LoadCustomBagde()
		{
			PresetBadgeContext context = PresetBadgeContext.Custom;

			if (_networkManager.Client.MasterService.GuildService.InGuild)
			{
				GuildBadgePresetInfo badgePresetInfo = new GuildBadgePresetInfo();
				// Stored badge data is used only when the guild has no preset id and the data is
				// not empty; otherwise the default custom context is kept.
				if (!_networkManager.Client.MasterService.GuildService.Guild.GuildBadgePresetInfoId.HasValue)
				{
					string badgeData = _networkManager.Client.MasterService.GuildService.BadgeData;
					if (!String.IsNullOrEmpty(badgeData))
					{
						badgePresetInfo.Data = badgeData;
						context = CreatePresetBadge(badgePresetInfo);
						context.Selected = true;
					}
				}
			}

			context.IsCustom = true;
			context.SelectPresetBadge = this;
			return context;
		}

		private PresetBadgeContext CreatePresetBadge(GuildBadgePresetInfo badgePresetInfo)
		{
			var badge = this._badgeDeserializer.Deserialize(badgePresetInfo.Data);

			PresetBadgeContext badgeContext = new PresetBadgeContext(badge)
			{
				Base = new BaseContext(),
				Ornament = new OrnamentContext(),
				Blazon = new BlazonContext(),
				SelectPresetBadge = this,
				RequiredLevel = badgePresetInfo.RequiredLevel,
				Locked = this._networkManager.Client.User.DbEntity.Level < badgePresetInfo.RequiredLevel,
				Info = badgePresetInfo,
				PremiumSprite = badge.Premium,
				IsPremium = badge.Premium != null
			};
			badgeContext.Configure();

			return badgeContext;
		}

		public void ChooseBadge(PresetBadgeContext badgeContext, bool openPreviousWindow)
		{
			// The event name is the 1-based position, so the custom entry at index 0 gives
			// "emblem_1".
			FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("emblem_" + (badgeContext.Index + 1));

			if (OnBadgeChosen != null)
				OnBadgeChosen(badgeContext);
			// Subscribers are called first, then every entry is deselected, the chosen one
			// included.
			foreach (var badge in Badges.Items)
			{
				badge.DeSelect();
			}

			if (openPreviousWindow)
				WindowsHandler.OpenPreviousWindow(0);
		}

		public PresetBadgeContext CustomBadge { get; private set; }
	}
}
