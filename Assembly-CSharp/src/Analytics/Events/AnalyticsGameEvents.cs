using System;
using System.Collections.Generic;
using UnityClient.Store;
using UnityClient.Store.IAP;
using QuaneRel;
using QuaneRel.Client.Store;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using UnityClient;
using QuaneRel.Events.Master;
using QuaneRel.Client;

#pragma warning disable 1591
namespace Analytics.Events
{
	/// <summary>
	/// Marked as flags, but Accepted is 0, so it cannot be detected by a bitwise test. Compare
	/// values instead.
	/// </summary>
	[Flags]
    public enum InvitationResponse : byte
	{
		Accepted,
		Rejected,
		Block,
		Retracted
	}

	/// <summary>
	/// Search is 0, so it compares as equal to no flags.
	/// </summary>
	[Flags]
	public enum FriendsAddSource : byte
	{
		Search,
		MatchResults
	}

	public interface IMatchEvent
	{
		void PressBattle(); // Pressed battle

		/// <summary>
		/// The parameter name says count, but it receives the matched room elements.
		/// </summary>
		void MatchmakingComplete(IEnumerable<MatchingRoomPlayersEvent.Element> botsCount); // matchmaking complete

		void MatchComplete(MatchResults matchResult); // match complete

		/// <summary>
		/// Map info event built from the match results.
		/// </summary>
		void MapInof(MatchResults matchResult); // map info
	}

	public interface ISocialEvent
	{
		void FriendAdd(FriendsAddSource source); // friend search results [clicked friend in search results]
		void FriendResponse(InvitationResponse response); // friend
		void TeamInvite(); // team modal view
		void TeamResponse(InvitationResponse response); // team response
		void AccountLink(bool isFacebook); // outside// account linked
		void AccountAlreadyLinked(); // outside// account already linked
		void AccountUnlink(bool isFacebook); // outside// account unlinked
		void RetentionUpdate(); // player returned
		void SecondSession();//2nd session
	}

	public interface ITutorialEvent
	{
		/// <summary>
		/// Reports reaching a TAStep in the first-time user funnel.
		/// </summary>
		void FirstTimeUser(TAStep step);
		void Send();
		void TalentsSwapped(); //last talent slot saved by player
		void ChestOpened(); //after first chest is opened
	}

	public interface IChestEvent
	{
		// game event
		void ChestReceived(UserChest chest); // battle loot
															  // store event
		void ChestUnlockStart(UserChest chest); // heroic chest unlock 
		void ChestOpen(UserChest chest); // heroic chest open 
	}

	/// <summary>
	/// The store events are configurable through IConfigurable.
	/// </summary>
	public interface IStoreEvent : IConfigurable
	{
		void FrictionlessBuyCoins(StorePackageCombined pack); // Instant buy
		void BattleRevive(int revivePrice); // in-batlle revive
		
		// store buyings
		void TalentUpgrade(UserAbility talent); // store// talent
		void StoreBuyTalent(UserAbility talent, StorePackageCombined pack); // store// talent
		void StoreBuyCoins(StorePackageCombined pack); // store// coins
		void StoreBuyChest(ChestType chestType, int packPrice); // store// chest
		void ChestUnlockComplete(UserChest userChest);
		void UpdatePiracyLevel();

		/// <summary>
		/// Records a finished in-app purchase along with its statistics.
		/// </summary>
		void MadePurchase(InAppPurchaseStatistic purchaseStatistic);
	}

	public interface ITalentsEvent
	{
		void TalentUpgrade(UserAbility talent); // talents// upgraded
		void TalentUnlocked(Ability talent); // talents//unlocked
		void TalentUseInBattle(UserAbility talent); // talents//used
	}
}
#pragma warning restore 1591
