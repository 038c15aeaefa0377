/*
 * Fills a set of bindable properties that describe one user's public profile for display. SetUser
 * is the entry point. It copies the name, level, rating and status flags from the published info,
 * and it derives the level progress fraction and the tier from balance data reached through the
 * network manager. It then starts a photo lookup that may finish later. Adult is fixed once at
 * construction from the stored under-age setting, while the photo lookup re-reads that setting on
 * every SetUser call.
 */
using System;
using EZData;
using QuaneRel.UI.Menu.Tiers;
using QuaneRel.Db.Model.Entities;
using UnityClient;
using UnityEngine;

public class UserInfoContext : Context
{
    /// <summary>
    /// SetUser reads the balance tables through _networkManager.Client on every call, so the client
    /// must be available by then.
    /// </summary>
    public UserInfoContext(INetworkManager networkManager, TierManager tierManager)
    {
        _networkManager = networkManager;
        _tierManager = tierManager;
        // This is read once here. A later change to the under-age setting does not update Adult
        // until a new context is built.
        Adult = !SettingsDataSerializer.Instance.SettingsData.UnderAge;       
    }

    public void SetUser(User.PublishedInfo userInfo)
    {
        Nickname = userInfo.Nickname;
        Level = userInfo.Level;
        // Progress is the XP above the level's minimum divided by the XP span to the next level,
        // and the casts make this a floating-point division. For example, with 1500 XP, a level
        // minimum of 1000 and a span of 1000, the result is 0.5. Clamp01 keeps any out-of-range
        // value within 0 to 1.
        LevelProgress = Mathf.Clamp01
        (
        (float)(userInfo.XP - _networkManager.Client.Balance.Player.GetMinXPForLevel(userInfo.Level)) /
        (float)_networkManager.Client.Balance.Player.GetXPDeltaToNextLevel(userInfo.Level)
        );
        Rating = userInfo.Rating;
        // The shown user's own tier, found by rating as the tier manager finds the player's.
        Tier = _networkManager.Client.Balance.Tier.GetTierIdByRating(userInfo.Rating);
        // Builds a sprite key from the tier id computed just above, so Tier must be set first;
        // tier 3 gives "tier_flag_3".
        TierFlag = "tier_flag_" + Tier;
        // Lower-cased, so the same country sent in any letter case gives the same flag key.
        Flag = userInfo.Country.ToLower();
        Online = userInfo.IsActive;
        InTeam = userInfo.IsWithTeam;
        
        ResolveFbPhoto(userInfo.FacebookId);
    }

    /// <summary>
    /// Clears HasFbIcon first, so a previous user's icon is not marked as present while the new
    /// lookup runs. The lookup is skipped entirely for under-age players, which leaves HasFbIcon
    /// false. The callback only sets the icon when a texture actually comes back. FBIcon itself is
    /// never cleared, so HasFbIcon is the value that says whether the icon belongs to the current
    /// user.
    /// </summary>
    private void ResolveFbPhoto(long? fbID)
    {
        HasFbIcon = false;
       
        if (!SettingsDataSerializer.Instance.SettingsData.UnderAge)
        {
            // The callback may run after this method returns, so FBIcon and HasFbIcon can change
            // some time after SetUser.
            FacebookPhotosRepository.Instance.TryGetPhoto(fbID, tex =>
            {
                if (tex != null)
                {
                    FBIcon = tex;
                    HasFbIcon = true;
                }
            });
        }
    }

    #region Properties

    /// <summary>
    /// Backing property for Nickname. Like every property below, its plain getter and setter read
    /// and write the bound value.
    /// </summary>
    private readonly Property<string> _privateNicknameProperty = new Property<string>();
    private readonly INetworkManager _networkManager;
    private readonly TierManager _tierManager;

    public Property<string> NicknameProperty
    {
        get
        {
            return _privateNicknameProperty;
        }
    }

    public string Nickname
    {
        get {  return NicknameProperty.GetValue(); }
        set {  NicknameProperty.SetValue(value, false); }
    }

    private readonly Property<int> _privateLevelProperty = new Property<int>();
    public Property<int> LevelProperty
    {
        get
        {
            return _privateLevelProperty;
        }
    }

    public int Level
    {
        get {  return LevelProperty.GetValue(); }
        set {  LevelProperty.SetValue(value, false); }
    }

    private readonly Property<float> _privateLevelProgressProperty = new Property<float>();
    public Property<float> LevelProgressProperty
    {
        get
        {
            return _privateLevelProgressProperty;
        }
    }
    
    public float LevelProgress
    {
        get {  return LevelProgressProperty.GetValue(); }
        set {  LevelProgressProperty.SetValue(value, false); }
    }

    private readonly Property<int> _privateRatingProperty = new Property<int>();
    public Property<int> RatingProperty
    {
        get
        {
            return _privateRatingProperty;
        }
    }

    public int Rating
    {
        get {  return RatingProperty.GetValue(); }
        set {  RatingProperty.SetValue(value, false); }
    }

    private readonly Property<int> _privateTierProperty = new Property<int>();
    public Property<int> TierProperty
    {
        get
        {
            return _privateTierProperty;
        }
    }

    public int Tier
    {
        get {  return TierProperty.GetValue(); }
        set {  TierProperty.SetValue(value, false); }
    }

    private readonly Property<string> _privateTierFlagProperty = new Property<string>();
    public Property<string> TierFlagProperty
    {
        get
        {
            return _privateTierFlagProperty;
        }
    }
    
    public string TierFlag
    {
        get {  return TierFlagProperty.GetValue(); }
        set {  TierFlagProperty.SetValue(value, false); }
    }

    private readonly Property<string> _privateFlagProperty = new Property<string>();
    public Property<string> FlagProperty
    {
        get
        {
            return _privateFlagProperty;
        }
    }
    
    public string Flag
    {
        get {  return FlagProperty.GetValue(); }
        set {  FlagProperty.SetValue(value, false); }
    }

    private readonly Property<bool> _privateOnlineProperty = new Property<bool>();
    
    public Property<bool> OnlineProperty
    {
        get
        {
            return _privateOnlineProperty;
        }
    }
    
    public bool Online
    {
        get {  return OnlineProperty.GetValue(); }
        set {  OnlineProperty.SetValue(value, false); }
    }

    private readonly Property<Texture2D> _privateFBIconProperty = new Property<Texture2D>();
    public Property<Texture2D> FBIconProperty
    {
        get
        {
            return _privateFBIconProperty;
        }
    }
    
    public Texture2D FBIcon
    {
        get {  return FBIconProperty.GetValue(); }
        set {  FBIconProperty.SetValue(value, false); }
    }

    private readonly Property<bool> _privateHasFbIconProperty = new Property<bool>();
    public Property<bool> HasFbIconProperty
    {
        get
        {
            return _privateHasFbIconProperty;
        }
    }
    
    public bool HasFbIcon
    {
        get {  return HasFbIconProperty.GetValue(); }
        set {  HasFbIconProperty.SetValue(value, false); }
    }

    private readonly Property<bool> _privateAdultProperty = new Property<bool>();
    public Property<bool> AdultProperty
    {
        get
        {
            return _privateAdultProperty;
        }
    }

    public bool Adult
    {
        get {  return AdultProperty.GetValue(); }
        set {  AdultProperty.SetValue(value, false); }
    }
    
    private readonly Property<bool> _privateInTeamProperty = new Property<bool>();
    public Property<bool> InTeamProperty
    {
        get
        {
            return _privateInTeamProperty;
        }
    }
    public bool InTeam
    {
        get {  return InTeamProperty.GetValue(); }
        set {  InTeamProperty.SetValue(value, false); }
    }

    #endregion
}
