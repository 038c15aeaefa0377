/*
 * Routes four global message-bus messages to a talent reminder controller. None of the handlers
 * runs until SubscribeReminders is called, and UnsubscribeReminders removes all four
 * registrations. Selecting a hero switches the current hero and then refreshes the other heroes
 * and the current one. Card-upgrade and new-talent messages refresh only the current hero. Closing
 * the chest screen refreshes every hero. After a hero select or a chest close, a
 * TalentReminderUpdateDataMessage is posted so listeners can read the new state.
 */
using UnityClient.Messaging;

/// <summary>
/// Class encapsulate message handling logic for talent reminder
/// </summary>
public class TalentReminderMessageHandling : IHandleMessage<UserHeroSelectMessage>, IHandleMessage<UserShowNewTalentMessage>,
IHandleMessage<UserUpgradeCardMessage>, IHandleMessage<CollectChestScreenCloseMessage>
{
	readonly UnityClient.ITalentReminderControll _badgeReminder;

	public TalentReminderMessageHandling(UnityClient.BadgeCounterReminder badgeReminder)
	{
		_badgeReminder = badgeReminder;
	}

	public void SubscribeReminders()
	{
		MessageBus.Global.Subscribe<UserHeroSelectMessage>(this);
		MessageBus.Global.Subscribe<UserUpgradeCardMessage>(this);
		MessageBus.Global.Subscribe<UserShowNewTalentMessage>(this);
		MessageBus.Global.Subscribe<CollectChestScreenCloseMessage>(this);
	}

	public void UnsubscribeReminders()
	{
		MessageBus.Global.Unsubscribe<UserHeroSelectMessage>(this);
		MessageBus.Global.Unsubscribe<UserUpgradeCardMessage>(this);
		MessageBus.Global.Unsubscribe<UserShowNewTalentMessage>(this);
		MessageBus.Global.Unsubscribe<CollectChestScreenCloseMessage>(this);
	}

	#region IHandleMessage implementation

	public void Handle(object sender, UserHeroSelectMessage message)
	{
		// The current hero must be switched first, so that both refreshes below treat the newly
		// selected hero as current.
		_badgeReminder.OnHeroSelected();
		_badgeReminder.UpdateDataForAllUserWithoutCurrent();
		_badgeReminder.UpdateDataForCurrentUser();
		MessageBus.Global.Post<TalentReminderUpdateDataMessage>(this, new TalentReminderUpdateDataMessage());
	}

	public void Handle(object sender, UserUpgradeCardMessage message)
	{
		_badgeReminder.UpdateDataForCurrentUser();
	}

	public void Handle(object sender, UserShowNewTalentMessage message)
	{
		_badgeReminder.UpdateDataForCurrentUser();
	}

	public void Handle(object sender, CollectChestScreenCloseMessage message)
	{
		// The other heroes are refreshed before the current one, matching the order used for hero
		// selection.
		_badgeReminder.UpdateDataForAllUserWithoutCurrent();
		_badgeReminder.UpdateDataForCurrentUser();
		MessageBus.Global.Post<TalentReminderUpdateDataMessage>(this, new TalentReminderUpdateDataMessage());
	}

	#endregion
}
