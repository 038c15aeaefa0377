/*
 * Decides whether to show one of three reminder tips through the shared TutorialTip, at a fixed
 * size per reminder. Each check backs off while a tutorial tip is already visible. It then reads
 * persistent counters from CustomAnalyticsHandler and the user's data from the network client.
 * After showing a tip, it updates those counters and calls Store so they persist. Static flags
 * limit two of the reminders to once per process, across all instances.
 */
using System;
using System.Linq;
using SimpleLogger;
using UnityClient;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using Utils.Formaters;

public class SmartTipHandler : IDisposable
{
	readonly INetworkManager _networkManager;
	static bool ShowGoToMapReminderHasShown; // Не показывать напоминание о переходе на карту, если оно уже показано за эту сессию
	static bool DontForgetToUpgradeHeroReminderHasShown; // Не показывать напоминание об улучшении героя, если оно уже показано за эту сессию

	public SmartTipHandler(INetworkManager networkManager)
	{
		_networkManager = networkManager;
	}

	public void TryShowGoToMapReminder()
	{
		if (TutorialTip.Instance.Visible)
		{
			return;
		}

		if (ShowGoToMapReminderHasShown) // Если за эту сессию уже показали напоминание - не показывать снова
		{
			return;
		}

		// A lifetime cap of three, kept in stored analytics data and raised by one each time the
		// reminder is shown.
		if (CustomAnalyticsHandler.Instance.Data.GotoMapReminderCount >= 3)	// Если напоминание уже показали 3 или более раз, то больше не показывать
		{
			return;
		}

		var message = Language.Get("ABILITY_SCREEN_MAP_PREFERENCE", "localization");

		var user = _networkManager.Client.User.DbEntity;
		// Requires at least 3 sessions and more than 20 battles, so exactly 20 battles fails;
		// after that, at least one character must be level 5 or above.
		bool isConditionMet = user.TotalSessions >= 3 && user.TotalBattles > 20;

		if (isConditionMet) // Продолжительные на сайте
		{
			User userDbEntityInfo = _networkManager.Client.User.DbEntity;
			var hasActiveCharacter = userDbEntityInfo.Characters.ToList().Find(c => c.PublicInfo.Level >= 5) != null;

			isConditionMet = hasActiveCharacter; // Есть активный герой
		}

		Logger.Log<SmartTipHandler>("TryShowGoToMapReminder -> user.TotalSessions = " + user.TotalSessions + ", user.TotalBattles = " + user.TotalBattles + ", conditions = " + isConditionMet);

		if (!isConditionMet)
		{
			return;
		}

		Logger.Log<SmartTipHandler>("TryShowGoToMapReminder -> ShowPopup");
		Show(message, 660, 240);
		ShowGoToMapReminderHasShown = true;
		CustomAnalyticsHandler.Instance.Data.GotoMapReminderCount++;
		CustomAnalyticsHandler.Instance.Store();
	}

	public void TryShowGoToHeroesReminder()
	{
		if (TutorialTip.Instance.Visible)
		{
			return;
		}

		if(CustomAnalyticsHandler.Instance.Data.BattlesSinceItemUpgradeOrHeroPurchase < 5) // Если пользователь не игравет 5 матчей без улучшения героя/предмета
		{
			return;
		}

		if(CustomAnalyticsHandler.Instance.Data.PlaceInBattleBelow4OnLast5MatchesAmount < 5) // Если в последних пяти матчах пользователь ниже 4
		{
			return;
		}

		var message = Language.Get("UPGRADE_REMINDER", "localization");

		var user = _networkManager.Client.User.DbEntity;
		var activeCharacter = _networkManager.Client.User.DbEntity.SelectedCharacter;
		var userItems = activeCharacter.GetItems();
		var bestUpgradeStage = _networkManager.Client.Balance.SharedItem.GetItemMaxUpgradeStage(activeCharacter.PublicInfo.Level);
		bool hasBestItem = false;
		bool hasUpgradeStarted = false;

		// Any item at the maximum upgrade stage for the selected hero's level, or any item with an
		// upgrade in progress, suppresses the reminder: with a maximum of 4 and items at stages 2
		// and 4, nothing is shown.
		foreach (UserItem item in userItems)
		{
			if (item.UpgradeStartedAt != null)
			{
				hasUpgradeStarted = true;
			}

			if (item.UpgradeStage == bestUpgradeStage)
			{
				hasBestItem = true;
			}
		}

		bool showGoToHeroScreenAndUpgradeReminder = !hasBestItem && !hasUpgradeStarted;

		if (!showGoToHeroScreenAndUpgradeReminder) // Всё проапрованно
		{
			return;
		}

		Show(message, 580, 250);
		// Zeroing the placement counter means it must reach 5 again before this reminder can
		// reappear; this reminder has no session flag.
		CustomAnalyticsHandler.Instance.Data.PlaceInBattleBelow4OnLast5MatchesAmount = 0;
		CustomAnalyticsHandler.Instance.Store();
	}

	public void TryShowDontForgetToUpgradeHeroReminderDone()
	{
		if (TutorialTip.Instance.Visible)
		{
			return;
		}

		if (DontForgetToUpgradeHeroReminderHasShown)
		{
			return;
		}

		// The threshold is 15 battles since the last item upgrade or hero purchase; missing
		// analytics data also skips the reminder.
		if (CustomAnalyticsHandler.Instance.Data == null || CustomAnalyticsHandler.Instance.Data.BattlesSinceItemUpgradeOrHeroPurchase < 15)
		{
			return;
		}

		var message = Language.Get("DONT_FORGET_UPGRADE", "localization");

		var activeCharacter = _networkManager.Client.User.DbEntity.SelectedCharacter;
		var userItems = activeCharacter.GetItems();
		var bestUpgradeStage = _networkManager.Client.Balance.SharedItem.GetItemMaxUpgradeStage(activeCharacter.PublicInfo.Level);
		bool hasBestItem = false;
		bool hasUpgradeStarted = false;

		foreach (UserItem item in userItems)
		{
			if (item.UpgradeStartedAt != null)
			{
				hasUpgradeStarted = true;
			}

			if (item.UpgradeStage == bestUpgradeStage)
			{
				hasBestItem = true;
			}
		}

		bool showGoToHeroScreenAndUpgradeReminder = !hasBestItem && !hasUpgradeStarted;

		if (!showGoToHeroScreenAndUpgradeReminder) // Всё проапрованно
		{
			return;
		}

		// The battle counter is reset and the session flag is set before the tip is shown, so this
		// reminder cannot repeat in the same session.
		CustomAnalyticsHandler.Instance.Data.BattlesSinceItemUpgradeOrHeroPurchase = 0;
		DontForgetToUpgradeHeroReminderHasShown = true;
		CustomAnalyticsHandler.Instance.Store();
		Show(message, 580, 250);
	}

	private void Show(string description, int width = 300, int height = 300)
	{
		TutorialTip.Instance.SetSize(width, height);
		TutorialTip.Instance.ShowTip2(description);
	}

	public void Dispose()
	{
	}
}
