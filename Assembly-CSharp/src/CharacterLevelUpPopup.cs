/*
 * Backs the level-up popup: it holds the level, experience figures, class avatar and class name in
 * bindable properties, and shows or hides itself through the injected popup queue. A caller sets
 * the class with SetClassImageAndName. It then calls either ShowSpecs with the new level, or
 * ShowReward with experience figures and a collect callback. Collect runs that callback and then
 * dequeues the popup, so ShowReward must come before Collect. The injected stock context is
 * reachable both as CurrentStock and through StockEzVariableContext.
 */
using System;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using QuaneRel;
using UnityClient;
using UnityEngine;
using Logger = SimpleLogger.Logger;

public class CharacterLevelUpPopup : Context, IVisible, IQueablePopup
{
    public CharacterLevelUpPopup(ShadowPopup shadowPopup)
    {
        shadowPopup.Register(this);
    }

    private Action _collectAction;

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

    private readonly Property<Sprite> _privateClassImageProperty = new Property<Sprite>();

    /// <summary>
    /// Holds the injected stock so bindings can reach it as a variable context; CurrentStock reads
    /// and writes its Value.
    /// </summary>
    public readonly VariableContext<StockContext> StockEzVariableContext = new VariableContext<StockContext>(null);

    private readonly Property<int> _privateLevelProperty = new Property<int>();

    private readonly Property<int> _privateCurrXPProperty = new Property<int>();

    private readonly Property<int> _privateMaxXPProperty = new Property<int>();

    private readonly Property<float> _privateXPPctProperty = new Property<float>();

    private readonly Property<string> _privateClassNameProperty = new Property<string>();

    public Property<bool> VisibleProperty => _privateVisibleProperty;

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value, false); }
    }

    public void SetClassImageAndName(string className)
    {
        // The sprite name is the lower-cased class name after "avatar_", e.g. "Mage" looks up
        // "avatar_mage" in the "avatars" sheet; a null className throws on ToLower.
        this.ClassImage = SpriteSheetRepository.Instance.GetSpriteByName("avatar_" + className.ToLower(), "avatars");
        this.ClassName = className;
    }

    public void ShowSpecs(int oldLevel, int newLevel)
    {
        Level = newLevel;
        this.ShowPopup();
    }

    public void ShowReward(int reward, int currentLevel, int currentXp, int maxXp, Action collectAction)
    {
        Level = currentLevel;
        CurrXP = currentXp;
        MaxXP = maxXp;
        // The cast makes this a float division: 250 of 1000 XP gives 0.25, while a maxXp of 0
        // yields infinity or NaN rather than an exception.
        XPPct = (float)CurrXP/MaxXP;
        _collectAction = collectAction;
        this.ShowPopup();
    }

    public void Collect()
    {
        // Throws if no reward was shown first, since only ShowReward assigns the callback; it runs
        // before the popup leaves the queue.
        _collectAction();
        this.ClosePopup();
    }

    public Property<Sprite> ClassImageProperty => _privateClassImageProperty;

    public Sprite ClassImage
    {
        get { return ClassImageProperty.GetValue(); }
        set { ClassImageProperty.SetValue(value, false); }
    }

    [Ninject.Inject]
    public StockContext CurrentStock
    {
        get { return StockEzVariableContext.Value; }
        set { StockEzVariableContext.Value = value; }
    }

    public Property<int> LevelProperty => _privateLevelProperty;

    public int Level
    {
        get { return LevelProperty.GetValue(); }
        set { LevelProperty.SetValue(value, false); }
    }

    public Property<int> CurrXPProperty => _privateCurrXPProperty;

    public int CurrXP
    {
        get { return CurrXPProperty.GetValue(); }
        set { CurrXPProperty.SetValue(value, false); }
    }

    public Property<int> MaxXPProperty => _privateMaxXPProperty;

    public int MaxXP
    {
        get { return MaxXPProperty.GetValue(); }
        set { MaxXPProperty.SetValue(value, false); }
    }

    public Property<float> XPPctProperty => _privateXPPctProperty;

    public float XPPct
    {
        get { return XPPctProperty.GetValue(); }
        set { XPPctProperty.SetValue(value, false); }
    }

    public Property<string> ClassNameProperty => _privateClassNameProperty;

    public string ClassName
    {
        get { return ClassNameProperty.GetValue(); }
        set { ClassNameProperty.SetValue(value, false); }
    }

    [Ninject.Inject]
    public PopupQueue PopupQueue { get; set; }

    public void ShowPopup()
    {
        this.PopupQueue.AddToQueue(this);
    }

    public void ClosePopup()
    {
        this.PopupQueue.RemoveFromQueue(this);
    }
}
