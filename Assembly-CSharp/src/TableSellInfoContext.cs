/*
 * Bindable view model of one row in a recycling leaderboard or clan carousel. SetData takes a
 * LeaderboardCellInfoData and copies its values into EZData properties that the UI binds to. When
 * the data lacks a rank, member count or join condition, it requests them from the guild service
 * and fills them in when the reply arrives; for user rows it also fetches the player's Facebook
 * photo. The button actions forward the stored source object to delegates supplied through the
 * data. OnItemMove reorders the shared carousel collection and raises an event saying whether the
 * row wrapped to either end or was removed.
 */
using System;
using EZData;
using QuaneRel.Client.Serialization;
using QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges;
using QuaneRel.Db.Model.Entities;
using QuaneRel.MasterServer.Tournament;
using QuaneRel.Shared;
using QuaneRel.UI.Menu.Tables;
using QuaneRel.Utils;
using UnityEngine;

[Obsolete("This class is obsolete. Use UserCellContext/ClanCellContext instead.", true)]
public class TableSellInfoContext : CycleItemContext
{
    /// <summary>
    /// Callbacks receive the row's source object, so the handler decides whether it is a user or a
    /// guild.
    /// </summary>
    public delegate void ResponseDelegate(object obj);
    public delegate void IntResponseDelegate(object obj, QuaneRel.Db.Model.Entities.GuildPromotion.Level promotionLevel);
    private ResponseDelegate returnDelegate;
    private ResponseDelegate removeDelegate;
    private ResponseDelegate approveDelegate;
    private IntResponseDelegate promoteDelegate;
    private TableCellPopup _infoPopup;
    /// <summary>
    /// Source object captured in SetData and passed to each action delegate.
    /// </summary>
    private object _obj;

    /// <summary>
    /// Initialised with empty handlers so OnItemMove can raise these events without null checks.
    /// </summary>
    public event Action<LeaderboardCellInfoData> StartSwaped = delegate { };
    public event Action<LeaderboardCellInfoData> EndSwaped = delegate { };
    public event Action<LeaderboardCellInfoData, bool> ItemRemoved = delegate { };

    public TableSellInfoContext(TableCellPopup infoPopup)
    {
        _infoPopup = infoPopup;
    }

    /// <summary>
    /// The collection is kept for OnItemMove, which moves items inside it.
    /// </summary>
    public TableSellInfoContext(CycleCollectionContext<TableSellInfoContext, LeaderboardCellInfoData> context, TableCellPopup infoPopup)
    {
        _leaderboardCarousel = context;
        _infoPopup = infoPopup;

        Free();
    }

    public LeaderboardCellInfoData Data
    {
        // Base data cast back, so SetData must be given a LeaderboardCellInfoData.
        get { return (LeaderboardCellInfoData)base.Data; }
    }

    /// <summary>
    /// Guild promotion level of the row's user, set only for user rows.
    /// </summary>
    public QuaneRel.Db.Model.Entities.GuildPromotion.Level PromoLevel { get; private set; }

    /// <summary>
    /// Runs for each row shown in this cell; values are overwritten, reset or requested here
    /// because the context holds whatever the previous row left.
    /// </summary>
    public override void SetData(ICycleItemData data)
    {
        base.SetData(data);

        _obj = Data.Obj;

        IsLocal = Data.IsLocalItem;
        HighLighted = Data.HighLighted;
        IsClanItem = Data.IsClanItem;
        Number = Data.Number.ToString();
        // An empty name shows as five question marks.
        Name = !string.IsNullOrEmpty(Data.Name) ? Data.Name : "?????";
        Xp = Data.Xp;

        if (!IsClanItem)
        {
            // The source may be a User.PublishedInfo or a UserTopEntry wrapping one; anything else
            // becomes a blank user with GuildId 0, so a later rank lookup asks for guild 0.
            User.PublishedInfo user = Data.Obj is User.PublishedInfo
                ? (User.PublishedInfo)Data.Obj
                : Data.Obj is UserTopEntry
                    ? ((UserTopEntry)Data.Obj).Entity
                    : new User.PublishedInfo { GuildId = 0 };

            // Cleared before the photo request so a previous row's photo flag is not shown while
            // the new one loads.
            HasFbIcon = false;
            ResolveFBPhoto();
            Online = Data.Online;
            UserXP = Data.UserXP;
            Level = Data.Level;
            ClassIcon = Data.ClassIcon;
            ClassLevel = Data.ClassLevel;
            ClassXP = Data.ClassXP;
            ClassVisible = Data.ClassVisible;
            // The country code is lower-cased, e.g. "DE" becomes "de"; an empty code, or one
            // containing "xx" in any case, shows no flag.
            Flag = !string.IsNullOrEmpty(Data.Flag) && !Data.Flag.ToLower().Contains("xx") ? Data.Flag.ToLower() : string.Empty;
            PromoLevel = user.GuildPromotionLevel;

            if (!string.IsNullOrEmpty(Data.Rank))
            {
                Rank = Data.Rank;
            }
            else
            {
                // The rank arrives asynchronously: the label keeps its old value until the reply
                // sets the guild name or the "??? clan" placeholder.
                NetworkManager.Instance.Client.MasterService.GuildService.RetrieveGuildInfo(user.GuildId).OnReceived += guild =>
                {
                    if (guild.HasResult)
                    {
                        Rank = guild.Result.Name;
                    }
                    else
                    {
                        SimpleLogger.Logger.Log(SimpleLogger.Logger.Level.Error,
                            "no result after collect league promotion (E4201)");
                        Rank = "??? clan";
                    }
                };
            }
        }
        else
        {
            Guild.PublishedInfo guild;

            // Clan rows require Obj to be a Guild.PublishedInfo, which both clan constructors of
            // the data provide.
            guild = (Guild.PublishedInfo)Data.Obj;

            OrdenBadge = BadgeUtils.Instance.GetCustomBadgeContext(guild, NetworkManager.Instance);
            JoinCondition = Data.JoinCondition;
            MembersCount = Data.MembersCount;

            // Either value missing triggers one guild request that rewrites both; rows built from
            // GuildShortInfo always take this path because their member count is empty.
            if (string.IsNullOrEmpty(Data.MembersCount) || string.IsNullOrEmpty(JoinCondition))
            {
                NetworkManager.Instance.Client.MasterService.GuildService.RetrieveGuildInfo(guild.Id).OnReceived += guildResult =>
                {
                    if (guildResult.HasResult)
                    {
                        // A null member list counts as 0, giving "0/50 members".
                        MembersCount =
                            (guildResult.Result.Members != null
                                ? guildResult.Result.Members.Length.ToString()
                                : "0") + "/50 members";

                        switch (guildResult.Result.Status)
                        {
                            case Guild.JoinStatus.Anyone:
                                JoinCondition = "Anyone can join";
                                break;
                            case Guild.JoinStatus.WithInvite:
                                JoinCondition = "Invite needed";
                                break;
                            case Guild.JoinStatus.WithApproval:
                                JoinCondition = "Request to join";
                                break;
                            default:
                                JoinCondition = "??? to join";
                                break;
                        }
                    }
                    else
                    {
                        // Placeholders used when the server returns no guild.
                        MembersCount = "??/50 members";
                        JoinCondition = "??? to join";
                    }
                };
            }
        }

        // The matching delegate must be set in the data before its action method is called, since
        // each method invokes it directly.
        returnDelegate = Data.OpenDetailDelegate;
        approveDelegate = Data.ApproveDelegate;
        removeDelegate = Data.RemoveDetailDelegate;
        promoteDelegate = Data.PromoteDelegate;
        RemoveText = Data.RemoveText;
        ApproveText = Data.ApproveText;
    }

    private void ResolveFBPhoto()
    {
        // Id 0 is used when the source is neither user type.
        var userId = Data.Obj is User.PublishedInfo 
            ? ((User.PublishedInfo)Data.Obj).Id 
            : Data.Obj is UserTopEntry 
                ? ((UserTopEntry) Data.Obj).Entity.Id 
                : 0;

        HasFbIcon = false;

        // Three asynchronous steps: fetch the user, stop if it is missing or invalid, then look up
        // the photo by Facebook id. Only a non-null texture sets FBIcon and HasFbIcon.
        NetworkManager.Instance.Client.MasterService.GetUser(userId).OnReceived += res =>
        {
            if (!res.HasResult) return;

            var user = res.Result;

            if (!user.IsValid) return;

            FacebookPhotosRepository.Instance.TryGetPhoto(res.Result.FacebookId, tex =>
            {
                if (tex == null) return;
                FBIcon = tex;
                HasFbIcon = true;
            });
        };
    }

    public void OpenDetails()
    {
        returnDelegate(_obj);
    }

    public void Remove()
    {
        removeDelegate(_obj);
    }

    public void Approve()
    {
        approveDelegate(_obj);
    }

    public void Promote(QuaneRel.Db.Model.Entities.GuildPromotion.Level promotionLevel)
    {
        promoteDelegate(_obj, promotionLevel);
    }

    #region Carousel

    private readonly CycleCollectionContext<TableSellInfoContext, LeaderboardCellInfoData> _leaderboardCarousel;

    /// <summary>
    /// Moves the item in the shared collection, then classifies the move using the count read after
    /// it. With 5 items, 0 to 4 raises EndSwaped, 4 to 0 raises StartSwaped, and any other pair
    /// raises ItemRemoved, with true only when the target index is 0. Each event carries this
    /// cell's current Data.
    /// </summary>
    public override void OnItemMove(int from, int to)
    {
        _leaderboardCarousel.Items.MoveItem(from, to);

        if (from == 0 && to == _leaderboardCarousel.Items.Count - 1)
        {
            EndSwaped(Data);
        }
        else if (from == _leaderboardCarousel.Items.Count - 1 && to == 0)
        {
            StartSwaped(Data);
        }
        else
        {
            ItemRemoved(Data, to == 0);
        }
    }

    #endregion

    /// <summary>
    /// Shows the popup given to the constructor.
    /// </summary>
    public void ShowPopup()
    {
        _infoPopup.ShowPopup();
    }

    #region properties

    /// <summary>
    /// Each property below pairs an EZData Property used by UI bindings with a plain accessor that
    /// reads or writes its value.
    /// </summary>
    private readonly Property<bool> _privateHighLightedProperty = new Property<bool>();

    public Property<bool> HighLightedProperty { get { return _privateHighLightedProperty; } }

    public bool HighLighted
    {
        get { return HighLightedProperty.GetValue(); }
        set { HighLightedProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateIsLocalProperty = new Property<bool>();

    public Property<bool> IsLocalProperty { get { return _privateIsLocalProperty; } }

    public bool IsLocal
    {
        get { return IsLocalProperty.GetValue(); }
        set { IsLocalProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateSelectedProperty = new Property<bool>();

    public Property<bool> SelectedProperty { get { return _privateSelectedProperty; } }

    public bool Selected
    {
        get { return SelectedProperty.GetValue(); }
        set { SelectedProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateIsClanItemProperty = new Property<bool>();

    public Property<bool> IsClanItemProperty { get { return _privateIsClanItemProperty; } }

    public bool IsClanItem
    {
        get { return IsClanItemProperty.GetValue(); }
        set { IsClanItemProperty.SetValue(value); }
    }

    private readonly Property<string> _privateNumberProperty = new Property<string>();

    public Property<string> NumberProperty { get { return _privateNumberProperty; } }

    public string Number
    {
        get { return NumberProperty.GetValue(); }
        set { NumberProperty.SetValue(value); }
    }

    private readonly Property<string> _privateNameProperty = new Property<string>();

    public Property<string> NameProperty { get { return _privateNameProperty; } }

    public string Name
    {
        get { return NameProperty.GetValue(); }
        set { NameProperty.SetValue(value); }
    }

    /// <summary>
    /// Online is bound as text: true stores "online", false stores "offline", and the getter
    /// compares against "online".
    /// </summary>
    private readonly Property<string> _privateOnlineProperty = new Property<string>();

    public Property<string> OnlineProperty => _privateOnlineProperty;

    public bool Online
    {
        get => OnlineProperty.GetValue() == "online";
        set => OnlineProperty.SetValue(value ? "online" : "offline");
    }

    #region badges

    /// <summary>
    /// Holds the clan badge context; it starts as null and is set only for clan rows.
    /// </summary>
    public readonly VariableContext<QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges.CustomBadgeContext> OrdenBadgeEzVariableContext = new VariableContext<QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges.CustomBadgeContext>(null);

    public QuaneRel.Context.Menu.Orden.BadgeCustomizer.Badges.CustomBadgeContext OrdenBadge
    {
        get { return OrdenBadgeEzVariableContext.Value; }
        set { OrdenBadgeEzVariableContext.Value = value; }
    }

    private readonly Property<bool> _privateHasFbIconProperty = new Property<bool>();

    public Property<bool> HasFbIconProperty { get { return _privateHasFbIconProperty; } }

    public bool HasFbIcon
    {
        get { return HasFbIconProperty.GetValue(); }
        set { HasFbIconProperty.SetValue(value); }
    }

    private readonly Property<Texture2D> _privateFBIconProperty = new Property<Texture2D>();

    public Property<Texture2D> FBIconProperty { get { return _privateFBIconProperty; } }

    public Texture2D FBIcon
    {
        get { return FBIconProperty.GetValue(); }
        set { FBIconProperty.SetValue(value); }
    }

    #endregion
    #region userXP

    private readonly Property<int> _privateLevelProperty = new Property<int>();

    public Property<int> LevelProperty { get { return _privateLevelProperty; } }

    public int Level
    {
        get { return LevelProperty.GetValue(); }
        set { LevelProperty.SetValue(value); }
    }
    
    private readonly Property<string> _privateXpProperty = new Property<string>();

    public Property<string> XpProperty { get { return _privateXpProperty; } }

    /// <summary>
    /// XP is shown grouped by spaces and parsed back after those spaces are removed.
    /// </summary>
    public int Xp
    {
        get { return int.Parse(XpProperty.GetValue().Replace(" ", string.Empty)); }
        // Values of 0 or less show "0"; 1234567 formats as "1 234 567", and Trim removes spaces
        // left before the first digit by unused groups.
        set { XpProperty.SetValue(value <= 0 ? "0" : string.Format("{0:### ### ###}", value).Trim()); }
    }

    private readonly Property<float> _privateUserXPProperty = new Property<float>();

    public Property<float> UserXPProperty { get { return _privateUserXPProperty; } }

    public float UserXP
    {
        get { return UserXPProperty.GetValue(); }
        set
        {
            // Progress is capped at 1; values below 0 are stored as given.
            if (value > 1)
                value = 1;

            UserXPProperty.SetValue(value);
        }
    }

    #endregion
    #region class

    private readonly Property<bool> _privateClassVisibleProperty = new Property<bool>();

    public Property<bool> ClassVisibleProperty { get { return _privateClassVisibleProperty; } }

    public bool ClassVisible
    {
        get { return ClassVisibleProperty.GetValue(); }
        set { ClassVisibleProperty.SetValue(value); }
    }
    
    private readonly Property<string> _privateClassIconProperty = new Property<string>();

    public Property<string> ClassIconProperty { get { return _privateClassIconProperty; } }

    public string ClassIcon
    {
        get { return ClassIconProperty.GetValue(); }
        set { ClassIconProperty.SetValue(value); }
    }

    private readonly Property<int> _privateClassLevelProperty = new Property<int>();

    public Property<int> ClassLevelProperty { get { return _privateClassLevelProperty; } }

    public int ClassLevel
    {
        get { return ClassLevelProperty.GetValue(); }
        set { ClassLevelProperty.SetValue(value); }
    }

    private readonly Property<float> _privateClassXPProperty = new Property<float>();

    public Property<float> ClassXPProperty { get { return _privateClassXPProperty; } }

    public float ClassXP
    {
        get { return ClassXPProperty.GetValue(); }
        set { ClassXPProperty.SetValue(value); }
    }

    #endregion

    private readonly Property<string> _privateFlagProperty = new Property<string>();

    public Property<string> FlagProperty { get { return _privateFlagProperty; } }

    public string Flag
    {
        get { return FlagProperty.GetValue(); }
        set { FlagProperty.SetValue(value); }
    }

    /// <summary>
    /// Set directly from the data, or later by the guild reply in SetData.
    /// </summary>
    private readonly Property<string> _privateRankProperty = new Property<string>();

    public Property<string> RankProperty { get { return _privateRankProperty; } }

    public string Rank
    {
        get { return RankProperty.GetValue(); }
        set { RankProperty.SetValue(value); }
    }

    /// <summary>
    /// MembersCount and JoinCondition can change after SetData returns, when the guild reply
    /// arrives.
    /// </summary>
    private readonly Property<string> _privateMembersCountProperty = new Property<string>();

    public Property<string> MembersCountProperty { get { return _privateMembersCountProperty; } }

    public string MembersCount
    {
        get { return MembersCountProperty.GetValue(); }
        set { MembersCountProperty.SetValue(value); }
    }

    private readonly Property<string> _privateJoinConditionProperty = new Property<string>();

    public Property<string> JoinConditionProperty { get { return _privateJoinConditionProperty; } }

    public string JoinCondition
    {
        get { return JoinConditionProperty.GetValue(); }
        set { JoinConditionProperty.SetValue(value); }
    }

    /// <summary>
    /// Button labels copied from the data in SetData.
    /// </summary>
    private readonly Property<string> _privateRemoveTextProperty = new Property<string>();

    public Property<string> RemoveTextProperty { get { return _privateRemoveTextProperty; } }

    public string RemoveText
    {
        get { return RemoveTextProperty.GetValue(); }
        set { RemoveTextProperty.SetValue(value); }
    }

    private readonly Property<string> _privateApproveTextProperty = new Property<string>();

    public Property<string> ApproveTextProperty { get { return _privateApproveTextProperty; } }

    public string ApproveText
    {
        get { return ApproveTextProperty.GetValue(); }
        set { ApproveTextProperty.SetValue(value); }
    }

    #endregion
}
