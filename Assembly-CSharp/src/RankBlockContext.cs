/*
 * RankBlockContext holds the bindable display state for one VIP rank block and owns three
 * BenefitContext slots, which fill in benefit labels and spawn 3D art under bound GameObjects.
 * SetData fills the title, tip text, points text and flags. Setting Achieved, Active or Inactive
 * re-renders the tip through SetRankTip. AddBenefit cycles through the three slots. Focus pushes
 * slot data onto the bound container's objects, polling every 10 frames until that container
 * exists, and restarts PlayEffects. Dispose cancels pending polls.
 */
using System;
using System.Collections.Generic;
using EZData;
using QuaneRel.Common;
using QuaneRel.Db.Model.Entities;
using UniRx;
using UnityEngine;
using UnityEngine.UI;

public class RankBlockContext : Context, IDisposable
{
	/// <summary>
	/// Template container whose objects are indexed by BenefitContext.Type to pick the 3D art
	/// prefab; it is shared by all three slots.
	/// </summary>
	private readonly CallbackContainer _links3d;
	/// <summary>
	/// Filled lazily by GOLinks and stays null until the context is bound to a GameObject carrying
	/// a CallbackContainer.
	/// </summary>
	private CallbackContainer _goLinks;
	/// <summary>
	/// Raw tip text, kept so SetRankTip can re-render it when the flags change without a new
	/// canExpire value.
	/// </summary>
	private string _rankTip = string.Empty;
	/// <summary>
	/// -1 means no benefit has been added yet, so the first AddBenefit lands on slot 0.
	/// </summary>
	private int _lastBenefitIndex = -1;
	private List<BenefitContext> _benefits = new List<BenefitContext>();

	/// <summary>
	/// Poll subscriptions start as empty disposables, so calling Dispose before any poll has
	/// started does nothing.
	/// </summary>
	private IDisposable _focusDisposable = UniRx.Disposable.Empty;
	private IDisposable _unfocusDisposable = UniRx.Disposable.Empty;

	public RankBlockContext(int id, CallbackContainer links3d)
	{
		_links3d = links3d;
		// Exactly three slots are created; AddBenefit and Focus assume indices 0 to 2.
		_benefits.Add(new global::BenefitContext(_links3d));
		_benefits.Add(new global::BenefitContext(_links3d));
		_benefits.Add(new global::BenefitContext(_links3d));
		ID = id;
	}

	public int Rank { get; private set; }

	public int ID { get; private set; }

	public void SetData(int rank, bool canExpire, int ptsNeed, float progress, bool active, bool inactive)
	{
		Rank = rank;
		Title = string.Format(Language.Get("VIP_RANK_TITLE", "localization"), rank);
		// This call sees the previous flag values, but the setters below run SetRankTip again, so
		// the final tip reflects the new flags.
		SetRankTip(canExpire);
		// The text is empty when ptsNeed is 0 or less. For 1234567 the format gives "1 234 567";
		// Trim drops the leading spaces the pattern leaves for shorter numbers.
		PointsNeed = ptsNeed > 0 ? string.Format(Language.Get("VIP_RANK_PTS_NEED", "localization"), string.Format("{0:### ### ###}", ptsNeed).Trim(), rank) : string.Empty;
		Progress = progress;
		Achieved = ptsNeed <= 0;
		Active = active;
		Inactive = inactive;
	}

	/// <summary>
	/// A null argument keeps the stored _rankTip; only a given value reloads the localized text.
	/// </summary>
	private void SetRankTip(bool? _canExpire = null)
	{
		if (_canExpire != null)
		{
			_rankTip = !_canExpire.Value ? Language.Get("VIP_CANT_EXPIRE", "localization") : Language.Get("VIP_RETENTION_TIP", "localization");
		}

		// A rank that is not achieved, or is active or inactive, gets newlines turned into " \r"
		// with doubled spaces collapsed, and RankTipDown is set. For example "A\nB" becomes "A
		// \rB". Otherwise \r is turned back into \n.
		if (!Achieved || Active || Inactive)
		{
			RankTip = _rankTip.Replace("\n", " \r").Replace("  ", " ");
			RankTipDown = true;
		}
		else
		{
			RankTip = _rankTip.Replace('\r', '\n');
			RankTipDown = false;
		}
	}

	public void AddBenefit(BenefitContext.Type type, int value)
	{
		// The index wraps modulo 3, so a fourth call overwrites slot 0.
		_lastBenefitIndex = (_lastBenefitIndex + 1) % 3;
		_benefits[_lastBenefitIndex].SetData(type, value);
	}

	public void ClearBenefits()
	{
		// Reset so the next AddBenefit starts again at slot 0.
		_lastBenefitIndex = -1;
		foreach (var benefit in _benefits)
		{
			benefit.Clear();
		}
	}

	public void Clear()
	{
		// Title, Rank, benefits and PlayEffects are left as they are; the false flags rerun
		// SetRankTip on the empty tip.
		_rankTip = RankTip = PointsNeed = string.Empty;
		Progress = 0f;
		Inactive = Active = Achieved = false;
	}
    
	public void Focus()
	{
		// Cancels any earlier poll so at most one is pending.
		_focusDisposable.Dispose();
		if (GOLinks != null)
		{
			for (int i = 0; i < 3; i++)
			{
				var benefit = _benefits[i];
				if (benefit != null)
				{
					// Slot i is applied to objects[i], so the bound container needs at least three
					// objects.
					benefit.ApplyTo(GOLinks.objects[i]);
				}
			}

			// The flag is set false first so the value goes through a change even when it was
			// already true.
			PlayEffects = false;
			PlayEffects = true;
		}
		else
		{
			// Until the context is bound, this polls every 10 Update frames. Once GOLinks
			// resolves, Focus runs again and disposes this subscription first.
			_focusDisposable = Observable.Where(Observable.IntervalFrame(10, FrameCountType.Update), ok => GOLinks != null).Subscribe(_ => Focus());
		}
	}

	public void UnFocus()
	{
		_unfocusDisposable.Dispose();
		if (GOLinks != null)
		{
			PlayEffects = false;
		}
		else
		{
			// Same 10-frame polling as Focus, cancelled by the rerun once GOLinks resolves.
			_unfocusDisposable = Observable.Where(Observable.IntervalFrame(10, FrameCountType.Update), ok => GOLinks != null).Subscribe(_ => UnFocus());
		}
	}

	public void Dispose()
	{
		_focusDisposable.Dispose();
		_unfocusDisposable.Dispose();
	}

    #region Properties

	public Property<string> TitleProperty { get; } = new Property<string>();

	public string Title
	{
		get { return TitleProperty.GetValue(); }
		set { TitleProperty.SetValue(value, false); }
	}

	public Property<string> RankTipProperty { get; } = new Property<string>();

	public string RankTip
	{
		get { return RankTipProperty.GetValue(); }
		set { RankTipProperty.SetValue(value, false); }
	}

    public Property<bool> RankTipDownProperty { get; } = new Property<bool>();

	public bool RankTipDown
	{
		get { return RankTipDownProperty.GetValue(); }
		set { RankTipDownProperty.SetValue(value, false); }
	}

	public Property<bool> AchievedProperty { get; } = new Property<bool>();

	public bool Achieved
	{
		get { return AchievedProperty.GetValue(); }
		set
		{
			AchievedProperty.SetValue(value, false);
			// Keeps the tip's form in step with the flag.
			SetRankTip();
		}
	}

	public Property<bool> ActiveProperty { get; } = new Property<bool>();

	public bool Active
	{
		get { return ActiveProperty.GetValue(); }
		set
		{
			ActiveProperty.SetValue(value, false);
			SetRankTip();
		}
	}

	public Property<bool> InactiveProperty { get; } = new Property<bool>();

	public bool Inactive
	{
		get { return InactiveProperty.GetValue(); }
		set
		{
			InactiveProperty.SetValue(value, false);
			SetRankTip();
		}
	}

	public Property<string> PointsNeedProperty { get; } = new Property<string>();

	public string PointsNeed
	{
		get { return PointsNeedProperty.GetValue(); }
		set { PointsNeedProperty.SetValue(value, false); }
	}

	public Property<float> ProgressProperty { get; } = new Property<float>();

	public float Progress
	{
		get { return ProgressProperty.GetValue(); }
		set { ProgressProperty.SetValue(value, false); }
	}

    public Property<bool> PlayEffectsProperty { get; } = new Property<bool>();

	public bool PlayEffects
	{
		get { return PlayEffectsProperty.GetValue(); }
		set { PlayEffectsProperty.SetValue(value, false); }
	}

	private CallbackContainer GOLinks
	{
		// Only a non-null result is cached; a null result is looked up again on the next access.
		get { return _goLinks ?? (_goLinks = BindedGameObject == null ? null : BindedGameObject.GetComponent<CallbackContainer>()); }
	}

    #endregion Properties
}

/// <summary>
/// One benefit slot: it keeps its type and value and renders them into a body GameObject, spawning
/// matching 3D art as the body's child.
/// </summary>
public class BenefitContext : Context
{
	private GameObject _body;
	private Text _title;
	private readonly CallbackContainer _links3d;

	public enum Type
	{
		gems,
		slots,
		fastRefill
	}

	public BenefitContext(CallbackContainer links3d)
	{
		_links3d = links3d;
	}

	public Type Type_ { get; private set; }
	public int Value { get; private set; }
	public GameObject Art3d { get; private set; }

	public void SetData(Type type, int value)
	{
		// Art of a different type is destroyed so ApplyTo spawns the matching prefab; the same
		// type keeps its existing art.
		if (Type_ != type && Art3d != null)
		{
			UnityEngine.Object.Destroy(Art3d);
			Art3d = null;
		}
		Type_ = type;
		Value = value;
	}

	public void ApplyTo(GameObject body)
	{
		_body = body;
		// The label is expected to be the body's first child.
		_title = body.transform.GetChild(0).GetComponent<Text>();
		switch (Type_)
		{
			case Type.gems:
				_title.text = string.Format(Language.Get("VIP_BENEFIT_GEMS", "localization"), Value);
				break;
			case Type.slots:
				_title.text = string.Format(Language.Get("VIP_BENEFIT_SLOTS", "localization"), Value);
				break;
			case Type.fastRefill:
				_title.text = string.Format(Language.Get("VIP_BENEFIT_FAST_REFILL", "localization"), Value);
				break;
		}

		if (Art3d == null)
		{
			// The prefab index is the enum value (gems 0, slots 1, fastRefill 2). Art is created
			// only when missing, so repeated ApplyTo calls reuse it.
			Art3d = (GameObject)UnityEngine.Object.Instantiate(_links3d.objects[(int)Type_]);
			Art3d.transform.parent = body.transform;
			Art3d.transform.localPosition = Vector3.zero;
			Art3d.transform.localScale = Vector3.one;
		}
	}

	public void Clear()
	{
		// _title stays null until ApplyTo has run.
		if (_title != null)
			_title.text = string.Empty;
		if (Art3d != null)
		{
			UnityEngine.Object.Destroy(Art3d);
			Art3d = null;
		}
	}
}
