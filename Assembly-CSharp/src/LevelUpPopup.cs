/*
 * Drives a level-up popup whose fields are EZData properties bound to the UI. ShowInfo loads the
 * reward, level and XP values, stores a collect callback and makes the info panel visible.
 * ShowReward swaps the info panel for the reward panel and activates the scene object named "3d -
 * Reward". Collect, Close and Share each end in ClosePopup, which simply clears Visible. The
 * constructor hides that scene object and fills Name from the user's nickname.
 */
using System;
using EZData;
using Ninject;
using UnityClient;
using UnityEngine;
using SimpleLogger;
using UniRx;
using UnityClient.Common;
using QuaneRel.UI.Menu;
using Assets.Scripts.Contexts.MenuContext.Popup;

public class LevelUpPopup : Context, IVisible, IQueablePopup
{
    private GameObject _3dReward;

    public LevelUpPopup(INetworkManager networkManager, ShadowPopup shadowPopup)
    {
        shadowPopup.Register(this);
        Name = networkManager.Client.User.DbEntity.Nickname;
        // Found once by name at construction; every later use checks for null because the scene
        // may not contain this object.
        _3dReward = GameObject.Find("3d - Reward");

        if (_3dReward != null)
        {
            _3dReward.SetActive(false);
        }
    }

    /// <summary>
    /// Set by ShowInfo; Collect calls it without a null check, so ShowInfo must run before Collect.
    /// </summary>
    Action _collectAction;

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }
    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateInfoVisibleProperty = new Property<bool>();
    public Property<bool> InfoVisibleProperty
    {
        get { return _privateInfoVisibleProperty; }
    }
    public bool InfoVisible
    {
        get { return InfoVisibleProperty.GetValue(); }
        set { InfoVisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateRewardVisibleProperty = new Property<bool>();
    public Property<bool> RewardVisibleProperty
    {
        get { return _privateRewardVisibleProperty; }
    }
    public bool RewardVisible
    {
        get { return RewardVisibleProperty.GetValue(); }
        set { RewardVisibleProperty.SetValue(value); }
    }

    /// <summary>
    /// Holds the injected stock context in a VariableContext so bindings can follow CurrentStock
    /// when it is replaced.
    /// </summary>
    public readonly VariableContext<StockContext> StockEzVariableContext = new VariableContext<StockContext>(null);

    public void ShowInfo(int reward, int currentLevel, int currentXp, int maxXp, Action collectAction)
    {
        CrystalReward = reward;

        Level = currentLevel;
        CurrXP = currentXp;
        MaxXP = maxXp;
        // The cast makes this float division, for example 30 of 120 XP gives 0.25. With MaxXP of
        // zero, the result is Infinity or NaN instead of an exception.
        XPPct = (float) CurrXP/MaxXP;

        _collectAction = collectAction;

        // The popup is made visible first, then the 3D reward is hidden and only the info panel is
        // shown, so it always opens on the info view.
        ShowPopup();
        if (_3dReward != null)
        {
            _3dReward.SetActive(false);
        }

        RewardVisible = false;
        InfoVisible = true;
    }

    private void ShowReward()
    {
        if (_3dReward != null)
        {
            _3dReward.SetActive(true);
        }

        // Info and reward panels are toggled together so only one is visible at a time.
        InfoVisible = false;
        RewardVisible = true;
    }

   [Inject]
    public StockContext CurrentStock
    {
        get { return StockEzVariableContext.Value; }
        set { StockEzVariableContext.Value = value; }
    }

    /// <summary>
    /// Runs the caller's action before hiding the popup, and leaves the 3D reward object in
    /// whatever state it had.
    /// </summary>
    public void Collect()
    {
        _collectAction();
        ClosePopup();
    }    
    
    /// <summary>
    /// Unlike Collect and Share, this also deactivates the 3D reward object before hiding the
    /// popup.
    /// </summary>
    public void Close()
    {
        if (_3dReward != null)
        { 
            _3dReward.SetActive(false);
        }

        ClosePopup();
    }

    public void Share()
    {  
        ClosePopup();
    }

    #region Level

    private readonly Property<int> _privateLevelProperty = new Property<int>();
    public Property<int> LevelProperty
    {
        get { return _privateLevelProperty; }
    }
    public int Level
    {
        get { return LevelProperty.GetValue(); }
        set { LevelProperty.SetValue(value); }
    }

    #endregion


    #region Name
    private readonly Property<string> _privateNameProperty = new Property<string>();
    public Property<string> NameProperty
    {
        get { return _privateNameProperty; }
    }
    public string Name
    {
        get { return NameProperty.GetValue(); }
        set { NameProperty.SetValue(value); }
    }

  
    #endregion

    #region CurrXP

    private readonly Property<int> _privateCurrXPProperty = new Property<int>();
    public Property<int> CurrXPProperty
    {
        get { return _privateCurrXPProperty; }
    }
    public int CurrXP
    {
        get { return CurrXPProperty.GetValue(); }
        set { CurrXPProperty.SetValue(value); }
    }

    #endregion
    #region MaxXP
    private readonly Property<int> _privateMaxXPProperty = new Property<int>();
    public Property<int> MaxXPProperty
    {
        get { return _privateMaxXPProperty; }
    }
    public int MaxXP
    {
        get { return MaxXPProperty.GetValue(); }
        set { MaxXPProperty.SetValue(value); }
    }

    #endregion

    #region XPPct

    private readonly Property<float> _privateXPPctProperty = new Property<float>();
    public Property<float> XPPctProperty
    {
        get { return _privateXPPctProperty; }
    }
    public float XPPct
    {
        get { return XPPctProperty.GetValue(); }
        set { XPPctProperty.SetValue(value); }
    }

    #endregion

    #region CrystalReward

    private readonly Property<int> _privateCrystalRewardProperty = new Property<int>();
    public Property<int> CrystalRewardProperty
    {
        get { return _privateCrystalRewardProperty; }
    }
    public int CrystalReward
    {
        get { return CrystalRewardProperty.GetValue(); }
        set { CrystalRewardProperty.SetValue(value); }
    }

    #endregion

    [Inject]
    public PopupQueue PopupQueue { get; set; }

    /// <summary>
    /// Only flips Visible; unlike the armor popup, it does not add itself to the injected
    /// PopupQueue.
    /// </summary>
    public void ShowPopup()
    {
        Visible = true;
    }

    public void ClosePopup()
    {
        Visible = false;
    }
}
