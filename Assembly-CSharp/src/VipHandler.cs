/*
 * Caches the static VIP rank table at construction and, once initialized, polls the user's VIP
 * balance and rank every second. A rise in balance waits until no popup is current and then shows
 * a collected popup with the gained points, whose closing may open the benefits popup. A rank
 * change refreshes potions, store currency and the header, stores the rank in PlayerPrefs and
 * re-registers the expiry notification. Dispose stops the poll and any pending wait.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Scripts.Contexts.MenuContext.Popup;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.Entities.Static;
using Ninject;
using UniRx;
using UnityClient;
using UnityEngine;

public class VipHandler : IInitializable, IDisposable {
	/// <summary>
	/// Sorted by rank id, so GetRankByBalance walks the ranks from the lowest id up.
	/// </summary>
	private readonly SortedDictionary<int, VipRank> _vipRanks = new SortedDictionary<int, VipRank> ();
	public SortedDictionary<int, VipRank> VipRanks { get { return _vipRanks; } }

	private readonly INetworkManager _networkManager;

	private int _vipRank;
	private int _vipBalance;
	private int _vipExpirySoon;

	private int _newVipRank;
	private int _newVipBalance;

	int _balanceTillCollect;

	private IDisposable _vipUpdaterDisposable = Disposable.Empty;
	private IDisposable _waitVipUpDisposable = null;

	public int VipMaxKnownBalance{ get; private set; }

	public VipHandler (INetworkManager _networkManager) {
		this._networkManager = _networkManager;
		InitStaticData ();
	}

	[Inject]
	public HeaderContext Header { get; set; }

	[Inject]
	public RefillPotionPopup RefillPotionPopup { get; set; }

	[Inject]
	public StoreContext StoreContext { get; set; }

	[Inject]
	public VipBenefitsPopup VipBenefitsPopup { get; set; }

	[Inject]
	public CollectedPopup CollectedPopup { get; set; }

	[Inject]
	public PopupQueue PopupQueue { get; set; }

	void InitStaticData () {
		VipRanks.Clear ();
		foreach (var x in _networkManager.Client.StaticData.VipRanks) {
			// Ids of zero or below are logged and left out of the cache.
			if (x.Key <= 0) {
				//NOTE: No RankID  0 on DB.
				SimpleLogger.Logger.Log<VipBenefitsPopup> ("Skip to cache rank info: ID " + x.Key + ", Nr " + x.Value.Nr, false);
				continue;
			}
			int rankId = x.Key;
			// A zero or negative Nr falls back to the id times 100, e.g. id 3 with Nr 0 is cached
			// with Nr 300.
			VipRank rank = new VipRank {
				Nr = x.Value.Nr > 0 ? x.Value.Nr : rankId * 100,
				RequiredBalance = x.Value.RequiredBalance,
				IapGoldAddK = x.Value.IapGoldAddK,
				AdditionalPotionSlots = x.Value.AdditionalPotionSlots,
				PotionRegenTimeSubtractK = x.Value.PotionRegenTimeSubtractK,
				Expirable = x.Value.Expirable
			};
			VipRanks.Add (x.Key, rank);
		}

		// Max over an empty sequence throws InvalidOperationException, so construction fails when
		// no rank with a positive id exists.
		VipMaxKnownBalance = VipRanks.Values.Max (x => x.RequiredBalance);
	}

	public void Initialize () {
		DateTime now = _networkManager.Client.ServerUtcNow;
		_vipRank = _networkManager.Client.User.DbEntity.GetVipRank (now).Nr;
		_vipBalance = _networkManager.Client.User.DbEntity.VipBalance;

		GetVipRankStatusResult rankStatus = _networkManager.Client.User.DbEntity.GetVipRankStatus (now);
		if (rankStatus.Expiration != null) {
			// Time is counted to one hour before expiry and registered only when that exceeds one
			// hour, e.g. expiry 5 hours away registers 4 hours, while 90 minutes away gives 30
			// minutes and nothing is registered.
			var leftTime = rankStatus.Expiration.Value.ExpirationAt.Subtract (now.AddHours(1));
			SimpleLogger.Logger.Log<VipHandler> ("RegisterVipExpire leftTime: " + leftTime.ToString(), false);
			if (leftTime.TotalHours > 1) {
				LocalNotificationManager.Instance.RegisterVipExpire (leftTime);
			}
		}

		// This subscription is the one disposed in Dispose.
		_vipUpdaterDisposable = Observable.Interval (TimeSpan.FromSeconds (1)).Subscribe (_ => { ReloadVipData (); });
	}

	private void ReloadVipData () {
		DateTime now = _networkManager.Client.ServerUtcNow;

		//	 check user VIP balance and rank
		_newVipBalance = _networkManager.Client.User.DbEntity.VipBalance;
		if (_newVipBalance > _vipBalance) {
			// The balance before the rise is kept so the popup can show the gain, e.g. 200 before
			// and 350 now shows 150.
			_balanceTillCollect = _vipBalance;
			// A wait still pending from an earlier rise is cancelled, so at most one popup wait
			// runs at a time.
			if (_waitVipUpDisposable != null) _waitVipUpDisposable.Dispose();

			_waitVipUpDisposable =
				Observable
					.Interval (TimeSpan.FromMilliseconds (500))
					.Where (ok => PopupQueue.CurrentPopup == null)
					.Subscribe (_ => {
						if (_waitVipUpDisposable != null) _waitVipUpDisposable.Dispose();
						_waitVipUpDisposable = null;
					CollectedPopup.OnClose += OnVipPtsCollected;
					CollectedPopup.AddItem (new CollectedItemInfo (CollectedPopup.Item.VIP, String.Empty, (_networkManager.Client.User.DbEntity.VipBalance - _balanceTillCollect).ToString ()));
					CollectedPopup.Show (false);
				});
		}

		if (_newVipBalance != _vipBalance) {
			SimpleLogger.Logger.Log<VipHandler> ("ReloadVipData, vipBalance = " + _newVipBalance + ", lastVipBalance = " + _vipBalance, false);
			_vipBalance = _newVipBalance;
		}

		_newVipRank = _networkManager.Client.User.DbEntity.GetVipRank (now).Nr;
		if (_newVipRank != _vipRank) {
			SimpleLogger.Logger.Log<VipHandler> ("ReloadVipData, vipRank = " + _newVipRank + ", lastVipRank = " + _vipRank, false);
			RefillPotionPopup.ReloadPotions (false);
			StoreContext.ReloadCurrencyAmounts ();
			// While a collected popup is still waiting, the header update is skipped here.
			if (_waitVipUpDisposable == null) {
				Header.UpdateVipRank ();
			}
			// The key is the user id followed by a fixed suffix, so each account on the device
			// keeps its own last rank.
			PlayerPrefs.SetInt (_networkManager.Client.User.DbEntity.Id + "_LAST_VIP_RANK_ONLINE", _newVipRank);
			PlayerPrefs.Save ();

			GetVipRankStatusResult rankStatus = _networkManager.Client.User.DbEntity.GetVipRankStatus (now);
			if (rankStatus.Expiration != null) {
				var leftTime = rankStatus.Expiration.Value.ExpirationAt.Subtract (now.AddHours(1));

				SimpleLogger.Logger.Log<VipHandler> ("RegisterVipExpire leftTime: " + leftTime.ToString(), false);
				if (leftTime.TotalHours > 1) {
					LocalNotificationManager.Instance.RegisterVipExpire (leftTime);
				}
			}
		}

		_vipRank = _newVipRank;
	}


	void OnVipPtsCollected () {
		// Unsubscribing first makes the handler run once for each subscription added when the
		// popup was shown.
		CollectedPopup.OnClose -= OnVipPtsCollected;
		// The benefits animation starts from the balance before the gain and is skipped once that
		// balance has reached the highest required balance in the table.
		if (_balanceTillCollect < VipMaxKnownBalance) {
			VipBenefitsPopup.ShowAnimated(_balanceTillCollect);
		}
	}

	public int GetRankByBalance (int balance) {
		// Returns the Nr of the last rank, in id order, whose required balance is reached,
		// stopping at the first that is not; e.g. requirements 0, 100, 500 for ids 1 to 3 and
		// balance 250 give rank 2's Nr, and a balance below the first requirement gives 0.
		int highestRank = 0;
		foreach (var vipRank in VipRanks.Values) {
			if (balance >= vipRank.RequiredBalance) {
				highestRank = vipRank.Nr;
			} else {
				break;
			}
		}

		return highestRank;
	}

	public void Dispose () {
		// The wait field is null when nothing is pending; the poll field starts as
		// Disposable.Empty, so disposing before Initialize does nothing.
		if (_waitVipUpDisposable != null) _waitVipUpDisposable.Dispose();
		_vipUpdaterDisposable.Dispose ();
	}
}
