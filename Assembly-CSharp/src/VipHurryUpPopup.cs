/*
 * VipHurryUpPopup is a queued popup shown when the player's VIP rank has dropped below the rank
 * last saved in PlayerPrefs under the user's id. TryShow compares the current rank with that saved
 * value and queues the popup on a drop; otherwise it saves the current rank. When the popup
 * becomes visible, the change handler fills the title and the three benefit rows from the saved
 * rank, then overwrites the saved value with the current rank. Links is found on the Animator's
 * GameObject, so Animator must be bound first. The store and Facebook actions close the popup
 * before acting.
 */
using System;
using System.Linq;
using EZData;
using Assets.Scripts.Contexts.MenuContext.Popup;
using QuaneRel.Common;
using Ninject;
using UniRx;
using UnityClient;
using UnityClient.UI;
using UnityEngine;
using UnityEngine.UI;

public class VipHurryUpPopup : Context, IVisible, IQueablePopup, IDisposable
{
	private readonly INetworkManager _networkManager;

	private CallbackContainer _links;
	private IDisposable _closeTimerDisposable = Disposable.Empty;

	public VipHurryUpPopup(INetworkManager networkManager, ShadowPopup shadowPopup)
	{
		_networkManager = networkManager;
		shadowPopup.Register(this);
        // Removed again in Dispose.
        VisibleProperty.OnChange += visibleProperty_OnChange;
	}

	[Inject]
	public IWindowsHandler WindowsHandler { get; set; }

	[Inject]
	public FacebookHandler FacebookHandler { get; set; }

	public bool TryShow()
	{
		var status = _networkManager.Client.User.DbEntity.GetVipRankStatus(_networkManager.Client.ServerUtcNow);
		var lastRank = PlayerPrefs.GetInt(_networkManager.Client.User.DbEntity.Id + "_LAST_VIP_RANK_ONLINE", 0);
		// With no saved value the default is 0. On a drop, the saved rank is kept so the popup can
		// still show the old rank; an equal or higher rank is saved at once.
		if (status.Rank.Nr < lastRank)
		{
			ShowPopup();
			return true;
		}
		PlayerPrefs.SetInt(_networkManager.Client.User.DbEntity.Id + "_LAST_VIP_RANK_ONLINE", status.Rank.Nr);
		PlayerPrefs.Save();
		return false;
	}

	public void OpenStore()
	{
		ClosePopup();
		WindowsHandler.OpenStoreWindow();
	}

	public void FBLogin()
	{
		ClosePopup();
		FacebookHandler.Login(true, false);
	}

	#region IVisible

	public Property<bool> VisibleProperty { get; } = new Property<bool>();

	public bool Visible
	{
		get { return VisibleProperty.GetValue(); }
		set
		{
			VisibleProperty.SetValue(value, false);
			// Animator must be bound before Visible is set.
			Animator.SetBool("in", value);
		}
	}

	private void visibleProperty_OnChange()
	{
		if (Visible)
		{
            AudioManager.Instance.PlayUISound(MenuSound.UI.LeagueCategoriesPopUp, SoundPriority.High, false);
			(Links.components[0] as Camera).enabled = true;
			// The bonus is shown only while the Facebook reward hasn't been received and the
			// player isn't under age; for example, 5000 is formatted as "5 000".
			var points = !_networkManager.Client.User.DbEntity.FbConnectionRewardReceived ? _networkManager.Client.StaticData.VipFacebookLoginPointsBonus : 0;
			FBLoginPromo = points > 0 && !SettingsDataSerializer.Instance.SettingsData.UnderAge ? string.Format(Language.Get("VIP_FBLOGIN_PROMO", "localization"), string.Format("{0:### ### ###}", points).Trim()) : string.Empty;
			// This must run before the saved rank is overwritten below, since it reads the
			// previous rank.
			LoadCurrentVipRank();
			PlayerPrefs.SetInt(_networkManager.Client.User.DbEntity.Id + "_LAST_VIP_RANK_ONLINE", _networkManager.Client.User.DbEntity.GetVipRankStatus(_networkManager.Client.ServerUtcNow).Rank.Nr);
			PlayerPrefs.Save();
		}
	}

	private void LoadCurrentVipRank()
	{
		var lastRank = PlayerPrefs.GetInt(_networkManager.Client.User.DbEntity.Id + "_LAST_VIP_RANK_ONLINE", 0);
		var rank = _networkManager.Client.StaticData.VipRanks.Values.FirstOrDefault(r => r.Nr == lastRank);

		Title = string.Format(Language.Get("VIP_RANK_TITLE", "localization"), lastRank);
		ClearBenefits();
		// Multipliers are shown as percentages: an IapGoldAddK of 0.25 gives 25.
		if (rank.IapGoldAddK > 0f)
		{
			SetBenefit(0, BenefitContext.Type.gems, Mathf.RoundToInt(100f * rank.IapGoldAddK));
		}
		if (rank.AdditionalPotionSlots > 0)
		{
			SetBenefit(1, BenefitContext.Type.slots, rank.AdditionalPotionSlots);
		}
		if (rank.PotionRegenTimeSubtractK > 0f)
		{
			SetBenefit(2, BenefitContext.Type.fastRefill, Mathf.RoundToInt(100f * rank.PotionRegenTimeSubtractK));
		}
	}

	private void SetBenefit(int index, BenefitContext.Type type, int value)
	{
		// Only rows 0 to 2 exist; other indices are ignored.
		if (index < 0 || index > 2)
		{
			return;
		}
		var body = Links.objects[index].transform;
		var title = body.GetChild(0).GetComponent<Text>();
		switch (type)
		{
			case BenefitContext.Type.gems:
				title.text = string.Format(Language.Get("VIP_BENEFIT_GEMS", "localization"), value);
				break;
			case BenefitContext.Type.slots:
				title.text = string.Format(Language.Get("VIP_BENEFIT_SLOTS", "localization"), value);
				break;
			case BenefitContext.Type.fastRefill:
				title.text = string.Format(Language.Get("VIP_BENEFIT_FAST_REFILL", "localization"), value);
				break;
		}

		// Child 0 is the label, and child 2 is treated as the art from an earlier call.
		if (body.childCount > 2)
		{
			UnityEngine.Object.Destroy(body.GetChild(2).gameObject);
		}

		// Art prefabs follow the three rows in Links.objects: gems 3, slots 4, fastRefill 5.
		var art3d = (GameObject)UnityEngine.Object.Instantiate(Links.objects[3 + (int)type]);
		art3d.transform.parent = body.transform;
		art3d.transform.localPosition = Vector3.zero;
		art3d.transform.localScale = Vector3.one;
	}
    
	private void ClearBenefits()
	{
		for (var i = 0; i < 3; i++)
		{
			var body = Links.objects[i].transform;
			var title = body.GetChild(0).GetComponent<Text>();
			title.text = string.Empty;

			if (body.childCount > 2)
			{
				UnityEngine.Object.Destroy(body.GetChild(2).gameObject);
			}
		}
	}

	#endregion IVisible

	#region IQueablePopup

	[Inject]
	public PopupQueue PopupQueue { get; set; }

	public void ShowPopup()
	{
		AudioManager.Instance.PlayUISound(MenuSound.UI.Click);
		PopupQueue.AddToQueue(this);
	}

	public void ClosePopup()
	{
		// Starts the exit animation and disables the camera. After 300 ms the popup leaves the
		// queue and the "out" flag is reset.
		Animator.SetBool("out", true);
		(Links.components[0] as Camera).enabled = false;
		_closeTimerDisposable = Observable.Timer(TimeSpan.FromMilliseconds(300)).Subscribe(_ =>
		{
			PopupQueue.RemoveFromQueue(this);
			Animator.SetBool("out", false);
			// The timer subscription disposes itself after it fires.
			_closeTimerDisposable.Dispose();
		});
	}

	#endregion IQueablePopup

	public void Dispose()
	{
		VisibleProperty.OnChange -= visibleProperty_OnChange;
		_closeTimerDisposable.Dispose();
	}

	#region Properties

	public Property<string> TitleProperty { get; } = new Property<string>();

	public string Title
	{
		get { return TitleProperty.GetValue(); }
		set { TitleProperty.SetValue(value, false); }
	}

	public Property<string> FBLoginPromoProperty { get; } = new Property<string>();

	public string FBLoginPromo
	{
		get { return FBLoginPromoProperty.GetValue(); }
		set { FBLoginPromoProperty.SetValue(value, false); }
	}

	public Property<Animator> AnimatorProperty { get; } = new Property<Animator>();

	public Animator Animator
	{
		get { return AnimatorProperty.GetValue(); }
		set { AnimatorProperty.SetValue(value, false); }
	}

	private CallbackContainer Links
	{
		// Cached on first access.
		get { return _links ?? (_links = Animator.GetComponent<CallbackContainer>()); }
	}

	#endregion Properties
}
