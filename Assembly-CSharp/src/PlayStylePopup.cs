/*
 * Fills a player-statistics popup from a User.PublishedInfo and shows it through the PopupQueue.
 * ShowPlayerStyleInfo sets every bound stat, many of them fixed at zero, then builds a six-value
 * array from constants and passes it to CreateMesh. CreateMesh finds and caches a UIPolygon under
 * the bound Animator, draws it, and then queues the popup. The queue shows the popup by setting
 * Visible, whose setter also drives the Animator's "in" flag. ClosePopup plays the "out" state and
 * removes the popup from the queue after 300 ms.
 */
using System;
using Assets.Scripts.Contexts.MenuContext.Popup;
using DG.Tweening;
using QuaneRel.Db.Model.Entities;
using UniRx;
using UnityClient;
using UnityEngine;
using UnityEngine.UI.Extensions;

public class PlayStylePopup : EZData.Context, IQueablePopup, IDisposable, IVisible
{
    /// <summary>
    /// Starts as Disposable.Empty, so Dispose can run before any close timer exists; ClosePopup
    /// replaces it with the pending timer.
    /// </summary>
    private IDisposable _closeTimerDisposable = Disposable.Empty;
    private const float maxValue = 1f;
    private SkinnedMeshRenderer _meshRenderer;
    private LineRenderer _lineRenderer;
    private Transform[] points;
    /// <summary>
    /// Found lazily on the first CreateMesh and reused by every later call.
    /// </summary>
    private UIPolygon _uiPolygon;
    /// <summary>
    /// Registers with the ShadowPopup and listens for visibility changes until Dispose removes the
    /// handler.
    /// </summary>
    public PlayStylePopup(ShadowPopup shadowPopup)
    {
        shadowPopup.Register(this);
        VisibleProperty.OnChange += OnVisibilityChange;
    }

    void OnVisibilityChange()
    {
        if (Visible)
        {
        }
    }

    public void Configure()
    {
    }

    [Ninject.Inject]
    public PopupQueue PopupQueue { get; set; }

    /// <summary>
    /// Fills the bound stats and ends by queueing the popup through CreateMesh. Stats that have no
    /// source in PublishedInfo are reset to zero on every call, so values from an earlier player
    /// never remain.
    /// </summary>
    public void ShowPlayerStyleInfo(User.PublishedInfo userPublishedInfo)
    {
        TotalBattles = 0;
        Accuracy = 0;
        Deaths = 0;
        Kills = 0;
        DistanceRun = 0;
        OneShotKills = 0;
        AssistedKills = 0;
        HighestBattleScore = 0;

        // The int cast drops any fraction, so an average of 3.9 shows as 3.
        AverageBattleKills = (int)userPublishedInfo.AverageKillsPerBattle;

        // TotalHours includes whole days and the cast truncates: 90000 seconds is 1 day 1 hour, so
        // this shows 25.
        TimeSpan t = TimeSpan.FromSeconds(userPublishedInfo.TotalPlayTimeS);
        TotalPlaytime = (int)t.TotalHours;

        // The mapping crosses names: TotalGemsEarned takes TotalEarnedGold, and TotalGoldEarned
        // takes TotalEarnedCoins.
        TotalGemsEarned = userPublishedInfo.TotalEarnedGold;
        TotalGoldEarned = userPublishedInfo.TotalEarnedCoins;

        // A null class id shows "-"; otherwise the id itself is shown as text.
        MostUsedHero = userPublishedInfo.MostUsedCharacterClassId == null ? "-" : userPublishedInfo.MostUsedCharacterClassId.ToString();

        KillStreak = 0;
        FirstPlaceKill = 0;
        Dominator = 0;
        MVP = 0;
        TripleKills = 0;
        DoubleKills = 0;
        Nemesis = 0;
        MostKills = 0;
        MostAssists = 0;
        Aggressor = 0;
        BestDefender = 0;
        HighestBattleDamage = userPublishedInfo.HighestDamageDealt;

        // The five polygon values are constants here and do not come from userPublishedInfo.
        float[] values =
        {
            0.5f,
            0.5f,
            1f,
            0.5f,
            1f,
        };

        // Reorders the five values and appends a fixed 1f: with the constants above this gives
        // {0.5, 1, 0.5, 0.5, 1, 1}. Indices 3, 2, 1 and 0 come first, then index 4.
        float[] x = new float[6] {values[3], values[2], values[1], values[0], values[4], 1f};
        CreateMesh(x);
    }
    /// <summary>
    /// A null array or one shorter than five entries returns at once. In that case nothing is drawn
    /// and ShowPopup is never reached, so the popup is not queued.
    /// </summary>
    private void CreateMesh(float[] values)
    {
        if (values == null || values.Length < 5)
        {
            return;
        }
        // Animator must already be bound and hold a UIPolygon child with a non-null slave before
        // the first call. The first such child found is cached in _uiPolygon.
        if (_uiPolygon == null)
        {
            Debug.LogError("Animator "+Animator);
            var components = Animator.GetComponentsInChildren<UIPolygon>();
            foreach (var component in components)
            {
                if (component.slave!=null)
                {
                    _uiPolygon = component;
                    break;
                }
                
            }
        }

        // Draws five sides from the array; the six-entry array from ShowPlayerStyleInfo passes its
        // extra value through as well.
        _uiPolygon.DrawPolygon(5,values);
        //This is a tweak which draw lines with the correct rotation first time
        _uiPolygon.Invoke("SetAllDirty", 0.16f);
        ShowPopup();
    }
    
    /// <summary>
    /// AddToQueue without repeats, so calling this while already queued only logs a refusal. The
    /// popup becomes visible only when the queue sets Visible.
    /// </summary>
    public void ShowPopup()
    {
        AudioManager.Instance.PlayUISound(MenuSound.UI.Click, SoundPriority.Low);
        PopupQueue.AddToQueue(this);
    }
    /// <summary>
    /// Sets "out" right away and removes the popup from the queue 300 ms later. That removal makes
    /// the queue set Visible false, which clears "in", and "out" is then reset for the next
    /// opening. A second call within the 300 ms replaces the stored handle, so Dispose can then
    /// cancel only the later timer.
    /// </summary>
    public void ClosePopup()
    {
        Animator.SetBool("out", true);
        _closeTimerDisposable = Observable.Timer(TimeSpan.FromMilliseconds(300)).Subscribe(_ =>
        {
            PopupQueue.RemoveFromQueue(this);
            Animator.SetBool("out", false);
            _closeTimerDisposable.Dispose();
        });
    }

    /// <summary>
    /// Removes the visibility handler and cancels a pending close timer, so a disposed popup is not
    /// removed from the queue later.
    /// </summary>
    public void Dispose()
    {
        VisibleProperty.OnChange -= OnVisibilityChange;
        _closeTimerDisposable.Dispose();
    }

    private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();
    public EZData.Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }
    /// <summary>
    /// Besides the bound value, it sets the Animator's "in" flag, so Animator must be bound before
    /// the queue shows or hides this popup.
    /// </summary>
    public bool Visible { get { return VisibleProperty.GetValue(); } set { VisibleProperty.SetValue(value, false); Animator.SetBool("in", value); } }

    private readonly EZData.Property<UnityEngine.Animator> _privateAnimatorProperty = new EZData.Property<UnityEngine.Animator>();
    public EZData.Property<UnityEngine.Animator> AnimatorProperty { get { return _privateAnimatorProperty; } }
    public UnityEngine.Animator Animator { get { return AnimatorProperty.GetValue(); } set { AnimatorProperty.SetValue(value, false); } }

    /// <summary>
    /// Each stat below pairs a private EZData.Property, exposed read-only for binding, with a typed
    /// get and set wrapper over it.
    /// </summary>
    private readonly EZData.Property<int> _privateTotalBattlesProperty = new EZData.Property<int>();
    public EZData.Property<int> TotalBattlesProperty { get { return _privateTotalBattlesProperty; } }
    public int TotalBattles { get { return TotalBattlesProperty.GetValue(); } set { TotalBattlesProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateAccuracyProperty = new EZData.Property<int>();
    public EZData.Property<int> AccuracyProperty { get { return _privateAccuracyProperty; } }
    public int Accuracy { get { return AccuracyProperty.GetValue(); } set { AccuracyProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateDeathsProperty = new EZData.Property<int>();
    public EZData.Property<int> DeathsProperty { get { return _privateDeathsProperty; } }
    public int Deaths { get { return DeathsProperty.GetValue(); } set { DeathsProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateKillsProperty = new EZData.Property<int>();
    public EZData.Property<int> KillsProperty { get { return _privateKillsProperty; } }
    public int Kills { get { return KillsProperty.GetValue(); } set { KillsProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateDistanceRunProperty = new EZData.Property<int>();
    public EZData.Property<int> DistanceRunProperty { get { return _privateDistanceRunProperty; } }
    public int DistanceRun { get { return DistanceRunProperty.GetValue(); } set { DistanceRunProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateOneShotKillsProperty = new EZData.Property<int>();
    public EZData.Property<int> OneShotKillsProperty { get { return _privateOneShotKillsProperty; } }
    public int OneShotKills { get { return OneShotKillsProperty.GetValue(); } set { OneShotKillsProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateAssistedKillsProperty = new EZData.Property<int>();
    public EZData.Property<int> AssistedKillsProperty { get { return _privateAssistedKillsProperty; } }
    public int AssistedKills { get { return AssistedKillsProperty.GetValue(); } set { AssistedKillsProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateHighestBattleScoreProperty = new EZData.Property<int>();
    public EZData.Property<int> HighestBattleScoreProperty { get { return _privateHighestBattleScoreProperty; } }
    public int HighestBattleScore { get { return HighestBattleScoreProperty.GetValue(); } set { HighestBattleScoreProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateAverageBattleKillsProperty = new EZData.Property<int>();
    public EZData.Property<int> AverageBattleKillsProperty { get { return _privateAverageBattleKillsProperty; } }
    public int AverageBattleKills { get { return AverageBattleKillsProperty.GetValue(); } set { AverageBattleKillsProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateTotalPlaytimeProperty = new EZData.Property<int>();
    public EZData.Property<int> TotalPlaytimeProperty { get { return _privateTotalPlaytimeProperty; } }
    public int TotalPlaytime { get { return TotalPlaytimeProperty.GetValue(); } set { TotalPlaytimeProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateTotalGemsEarnedProperty = new EZData.Property<int>();
    public EZData.Property<int> TotalGemsEarnedProperty { get { return _privateTotalGemsEarnedProperty; } }
    public int TotalGemsEarned { get { return TotalGemsEarnedProperty.GetValue(); } set { TotalGemsEarnedProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateTotalGoldEarnedProperty = new EZData.Property<int>();
    public EZData.Property<int> TotalGoldEarnedProperty { get { return _privateTotalGoldEarnedProperty; } }
    public int TotalGoldEarned { get { return TotalGoldEarnedProperty.GetValue(); } set { TotalGoldEarnedProperty.SetValue(value, false); } }

    private readonly EZData.Property<string> _privateMostUsedHeroProperty = new EZData.Property<string>();
    public EZData.Property<string> MostUsedHeroProperty { get { return _privateMostUsedHeroProperty; } }
    public string MostUsedHero { get { return MostUsedHeroProperty.GetValue(); } set { MostUsedHeroProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateKillStreakProperty = new EZData.Property<int>();
    public EZData.Property<int> KillStreakProperty { get { return _privateKillStreakProperty; } }
    public int KillStreak { get { return KillStreakProperty.GetValue(); } set { KillStreakProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateFirstPlaceKillProperty = new EZData.Property<int>();
    public EZData.Property<int> FirstPlaceKillProperty { get { return _privateFirstPlaceKillProperty; } }
    public int FirstPlaceKill { get { return FirstPlaceKillProperty.GetValue(); } set { FirstPlaceKillProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateDominatorProperty = new EZData.Property<int>();
    public EZData.Property<int> DominatorProperty { get { return _privateDominatorProperty; } }
    public int Dominator { get { return DominatorProperty.GetValue(); } set { DominatorProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateMVPProperty = new EZData.Property<int>();
    public EZData.Property<int> MVPProperty { get { return _privateMVPProperty; } }
    public int MVP { get { return MVPProperty.GetValue(); } set { MVPProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateTripleKillsProperty = new EZData.Property<int>();
    public EZData.Property<int> TripleKillsProperty { get { return _privateTripleKillsProperty; } }
    public int TripleKills { get { return TripleKillsProperty.GetValue(); } set { TripleKillsProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateDoubleKillsProperty = new EZData.Property<int>();
    public EZData.Property<int> DoubleKillsProperty { get { return _privateDoubleKillsProperty; } }
    public int DoubleKills { get { return DoubleKillsProperty.GetValue(); } set { DoubleKillsProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateNemesisProperty = new EZData.Property<int>();
    public EZData.Property<int> NemesisProperty { get { return _privateNemesisProperty; } }
    public int Nemesis { get { return NemesisProperty.GetValue(); } set { NemesisProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateMostKillsProperty = new EZData.Property<int>();
    public EZData.Property<int> MostKillsProperty { get { return _privateMostKillsProperty; } }
    public int MostKills { get { return MostKillsProperty.GetValue(); } set { MostKillsProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateMostAssistsProperty = new EZData.Property<int>();
    public EZData.Property<int> MostAssistsProperty { get { return _privateMostAssistsProperty; } }
    public int MostAssists { get { return MostAssistsProperty.GetValue(); } set { MostAssistsProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateAggressorProperty = new EZData.Property<int>();
    public EZData.Property<int> AggressorProperty { get { return _privateAggressorProperty; } }
    public int Aggressor { get { return AggressorProperty.GetValue(); } set { AggressorProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateBestDefenderProperty = new EZData.Property<int>();
    public EZData.Property<int> BestDefenderProperty { get { return _privateBestDefenderProperty; } }
    public int BestDefender { get { return BestDefenderProperty.GetValue(); } set { BestDefenderProperty.SetValue(value, false); } }

    private readonly EZData.Property<int> _privateHighestBattleDamageProperty = new EZData.Property<int>();
    public EZData.Property<int> HighestBattleDamageProperty { get { return _privateHighestBattleDamageProperty; } }
    public int HighestBattleDamage { get { return HighestBattleDamageProperty.GetValue(); } set { HighestBattleDamageProperty.SetValue(value, false); } }
}
