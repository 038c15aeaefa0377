/*
 * Tracks which hero classes have already had their unlock highlight seen, and sets the highlight
 * and armor-state flags on hero and armor elements of the heroes screen. The constructor restores
 * the seen class ids from PlayerPrefs, where they are stored as a protobuf message encoded in
 * Base64. Configure must run before the check methods, because it supplies the screen and grid
 * they read. Configure also subscribes to hero selection, which records the hero's class and saves
 * at once, and to active-armor changes, which recheck the matching element. Dispose removes both
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.IO;
using ProtoBuf;
using ProtoBuf.Meta;
using UniRx;
using UnityClient.Common;
using UnityClient.Heroes;
using UnityEngine;
using UnityEngine.SceneManagement;
using Disposable = UniRx.Disposable;

namespace QuaneRel.UI.Menu.Heroes
{
	/// <summary>
	/// Manages if a hero element is displayed with a notification (highlight)
	/// </summary>
	[ProtoContract(SkipConstructor = true)]
	public class HeroesNotificationHandler : IDisposable
	{
		private readonly UnityClient.INetworkManager _networkManager;
		private readonly RuntimeTypeModel _model;
		private HeroesScreenContext _heroesScreen;
		private HeroesGridContext _heroesGrid;
		private IDisposable _activeArmorDisposable = Disposable.Empty;

		public HeroesNotificationHandler(UnityClient.INetworkManager networkManager)
		{
			_networkManager = networkManager;
			// Serialization of this type goes through this handler's own model instance rather
			// than the shared default model.
			_model = TypeModel.Create();
			_model.AutoCompile = false;
			Load();
		}

		/// <summary>
		/// Holds the class ids whose unlock highlight has been cleared. It is the only protobuf
		/// member, so it is all that Save writes and Load restores.
		/// </summary>
		[ProtoMember(1)]
		public List<int> ShownNotificationsForClasses { get; set; }

		public void Configure(HeroesScreenContext heroesScreen, HeroesGridContext heroesGrid)
		{
			_heroesScreen = heroesScreen;
			_heroesGrid = heroesGrid;
			_heroesGrid.OnAnyHeroSelected += heroesGrid_OnAnyHeroSelected;
			// The subscription is kept so that Dispose can end it.
			_activeArmorDisposable = _heroesScreen.ActiveArmorSbj.Subscribe(OnActiveArmorChanged);
		}

		private void OnActiveArmorChanged(UnityClient.Store.Armors.Armor armor)
		{
			// A null armor gives no owner to match, so only the currently selected element is
			// rechecked.
			if (armor == null) {
				CheckHeroElementNotification(_heroesGrid.HeroElements.SelectedItem);
				return;
			}

			// Only the first element with the armor owner's class id is rechecked.
			foreach (var item in _heroesGrid.HeroElements.Items) {
				if (armor.Owner.Character.PublicInfo.ClassId == item.Hero.Character.PublicInfo.ClassId) {
					CheckHeroElementNotification(item);
					break;
				}
			}
		}

		/// <summary>
		/// Clear notification for selected item
		/// </summary>
		private void heroesGrid_OnAnyHeroSelected(IdleHero hero)
		{
			// Heroes still gated by rank are not recorded, so their highlight can appear once the
			// rank gate no longer holds.
			if (!ShownNotificationsForClasses.Contains(hero.Character.PublicInfo.ClassId)
			    && !hero.NeedRankForUnlock) {
				ShownNotificationsForClasses.Add(hero.Character.PublicInfo.ClassId);
				Save();
			}
		}

		public void CheckHeroMenuNotifications()
		{
			int count = 0;
			foreach (var heroElement in _heroesGrid.HeroElements.Items) {
				CheckHeroElementNotification(heroElement);
				count += 0;
			}

			// The screen count is 1 only when an active armor exists and is in fit state. A null
			// active armor gives 0.
			count += _heroesScreen.ActiveArmor.Value == null || !_heroesScreen.ActiveArmor.Value.IsInFitState ? 0 : 1;

			this._heroesScreen.Notifications = count;
		}

		public void CheckArmorElementNotification(ArmorElement armorElement)
		{
			// The badge is 1 only when the armor is ready for fit and is not ready for upgrade,
			// not ready for quick delivery and does not have NoUpgrades set.
			armorElement.Notifications =
				!armorElement.Armor.IsReadyForFit || armorElement.Armor.IsReadyForUpgrade || armorElement.Armor.IsReadyForQuickDelivery || armorElement.Armor.NoUpgrades
					? 0 : 1;
		}

		public void CheckHeroElementNotification(HeroElement heroElement)
		{
			// The count is 1 only for a hero that is neither unlocked nor gated by rank, meaning
			// it can be unlocked now.
			int count = heroElement.Hero.Unlocked || heroElement.Hero.NeedRankForUnlock ? 0 : 1;

			heroElement.Notifications =
				ShownNotificationsForClasses.Contains(heroElement.Hero.Character.PublicInfo.ClassId)
					? 0 : count;

			// While the unlock highlight shows, the delivery and fit flags are left as they were.
			if (heroElement.Notifications > 0)
				return;

			var armor = heroElement.Hero.UpgradingArmor;
			if (armor == null) {
				heroElement.HasDeliveryState = false;
				heroElement.HasFitState = false;
				return;
			}

			if (armor.IsReadyForUpgrade) {
				heroElement.HasDeliveryState = false;
				heroElement.HasFitState = false;
				return;
			}

			var isReadyInD = armor.IsInDeliveryState;
			var isReadyInFit = armor.IsInFitState;

			Debug.Log($"Armor {armor.Title}, Ready for upgrade  = {armor.IsReadyForUpgrade}, " +
			          $"armor.IsReadyForQuickDelivery = {armor.IsReadyForQuickDelivery}, " +
			          $"armor.IsReadyForFit = {armor.IsReadyForFit}, armor.NoUpgrades = {armor.NoUpgrades}");
			if (isReadyInD) {
				heroElement.HasDeliveryState = isReadyInD;
				heroElement.HasFitState = false;
			}

			// If the armor is in both states, this block runs last, so fit wins and delivery is
			// cleared.
			if (isReadyInFit) {
				heroElement.HasFitState = isReadyInFit;
				heroElement.HasDeliveryState = false;
			}
		}

		public void ReloadHeroElementNotification(IdleHero hero)
		{
			foreach (var heroElement in _heroesGrid.HeroElements.Items) {
				if (heroElement.Hero.Character.PublicInfo.ClassId == hero.Character.PublicInfo.ClassId) {
					CheckHeroElementNotification(heroElement);
					break;
				}
			}
		}

		public void Save()
		{
			using var instream = new MemoryStream();
			_model.Serialize(instream, this);
			var str = System.Convert.ToBase64String(instream.ToArray());

			PlayerPrefs.SetString("shownNotifications", str);
			PlayerPrefs.Save();
		}

		private void Load()
		{
			// A missing key gives an empty string, which leads to an empty list.
			var str = PlayerPrefs.GetString("shownNotifications", string.Empty);
			if (string.IsNullOrEmpty(str)) {
				ShownNotificationsForClasses = new List<int>();
				return;
			}

			byte[] bytes = System.Convert.FromBase64String(str);
			using var stream = new MemoryStream(bytes);
			// SkipConstructor means deserialization builds the instance without running the
			// constructor, so Load is not re-entered.
			var serializeObject = _model.Deserialize(stream, null, typeof(HeroesNotificationHandler)) as HeroesNotificationHandler;
			ShownNotificationsForClasses = serializeObject.ShownNotificationsForClasses;
		}

		public void Dispose()
		{
			_heroesGrid.OnAnyHeroSelected -= heroesGrid_OnAnyHeroSelected;
			_activeArmorDisposable.Dispose();
		}
	}
}
