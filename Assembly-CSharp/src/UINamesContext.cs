/*
 * Holds the localized caption strings that UI widgets bind to, each in its own
 * EZData.Property<string> inside an EZData.Context. UpdateLabels looks each text up with
 * Language.Get by key and writes it through the matching string setter, which stores it with
 * SetValue. Binding code reads the same Property object through the matching ...Property getter.
 * Ten captions get TEXT_COLOR_NORMAL in front and the pause message is upper-cased. Eleven
 * captions are not touched by UpdateLabels and change only when outside code assigns them. Nothing
 * is looked up at construction, so UpdateLabels must run before the captions hold looked-up text,
 * and again whenever Language.Get would return different text.
 */
using UnityEngine;

public class UINamesContext : EZData.Context
{
    /// <summary>
    /// Markup prefix glued in front of the ten captions at the top of UpdateLabels (Stat through
    /// Battle) and nowhere else. Its characters reach the label unchanged, so editing it alters
    /// only those ten. String concatenation treats a null lookup as empty, so even then the caption
    /// still gets this prefix.
    /// </summary>
    const string TEXT_COLOR_NORMAL = "[544234]";
    // BTN's Labels
    private readonly EZData.Property<string> _privateStatProperty = new EZData.Property<string>();
    /// <summary>
    /// Each backing field is readonly and created once with the context, so a binding made against
    /// one Property instance stays valid for the object's whole life. The setters call SetValue on
    /// that instance rather than swapping the field.
    /// </summary>
    private readonly EZData.Property<string> _privateOrdenProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateOptionsProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateAboutProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateNextProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateWarriorsProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateArmoryProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateAbilitiesProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateAmuletsProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateBattleProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateActivatedProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateActivateProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateCoinsProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateCrystalsProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateDeliveryProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateFitProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateOrProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateUpgradeProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateAcceptProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateDeclineProperty = new EZData.Property<string>();
    /// <summary>
    /// The three match-type captions and the two after them are the only ones looked up with "Map
    /// Select" as the second Language.Get argument.
    /// </summary>
    private readonly EZData.Property<string> _privateMatchDeathProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateMatchTeamProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateMatchOrdenProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privatePlayMatchProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateMatchingOtherPlayersProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateInviteProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateInGameLanguageProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateMakeASuggestionProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateReportAProblemProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateOnProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateOffProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateControlAdjustmentsProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateMusicProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateNotificationProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateSoundProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateGlobalProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateProfileProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateSearchProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateTitleProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateCollectProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateDailyPlayComboProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateEveryDayComboProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateLaterProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateRegisterProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateUserAlreadyExistsProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateLoginPleaseProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateConnectionLostProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateReconnectProperty = new EZData.Property<string>();
    /// <summary>
    /// Full and the four fields after it (GoFight, Refill, Wait, PotionPopupCaption) are not
    /// assigned in UpdateLabels. They hold text only when outside code sets them through their
    /// properties.
    /// </summary>
    private readonly EZData.Property<string> _privateFullProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateGoFightProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateRefillProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateWaitProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privatePotionPopupCaptionProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateFreezeProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateLevelProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateLeaveItProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privatePowerPopupCaptionProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateQuitingProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateContinueProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateDeathProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateGameOverProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateKillProperty = new EZData.Property<string>();
    /// <summary>
    /// Name, Rank and Score also get no value from UpdateLabels. Their text comes only from
    /// assignments made through their properties.
    /// </summary>
    private readonly EZData.Property<string> _privateNameProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateRankProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateScoreProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateQuitProperty = new EZData.Property<string>();
    /// <summary>
    /// Filled from its key and then upper-cased, unlike every other caption, which keeps the lookup
    /// result as returned.
    /// </summary>
    private readonly EZData.Property<string> _privatePauseScreenMessageProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateBtnShareProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateAssistedKillsProperty = new EZData.Property<string>();
    /// <summary>
    /// Killed, OneShootKills and ShootAccuracy sit among captions that UpdateLabels fills, but this
    /// method does not assign them.
    /// </summary>
    private readonly EZData.Property<string> _privateKilledProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateOneShootKillsProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateShootAccuracyProperty = new EZData.Property<string>();
    private readonly EZData.Property<string> _privateRoundDeadProperty = new EZData.Property<string>();

    /// <summary>
    /// Does no lookup, so until UpdateLabels runs every caption holds whatever a fresh
    /// EZData.Property&lt;string&gt; starts with. The owner has to call UpdateLabels before showing
    /// bound labels.
    /// </summary>
    public UINamesContext()
    {

    }

    /// <summary>
    /// Refreshes 62 of the 73 captions in one pass. Each line looks a key up with Language.Get and
    /// pushes the result through the string setter into its Property. The assignments do not read
    /// one another, so their order carries no meaning, and one line can be moved without affecting
    /// the rest. Rerunning the method overwrites each covered caption with the current lookup
    /// result rather than adding to it.
    /// </summary>
    public void UpdateLabels()
    {
        // This and the next nine captions are the only prefixed ones. For example, if the key
        // resolved to "Stats", Stat would become "[544234]Stats".
        Stat = TEXT_COLOR_NORMAL + Language.Get("MENU_BTN_STAT");
        // The key here (BTN_CLAN) does not match the property name or the MENU_BTN_ pattern of its
        // neighbours. Translations for this caption have to be found by the key, not by the name.
        Orden = TEXT_COLOR_NORMAL + Language.Get("BTN_CLAN");
        Options = TEXT_COLOR_NORMAL + Language.Get("MENU_BTN_OPTIONS");
        About = TEXT_COLOR_NORMAL + Language.Get("MENU_LABEL_ABOUT");
        Next = TEXT_COLOR_NORMAL + Language.Get("MENU_BTN_NEXT");
        // Warriors is filled from MENU_BTN_HEROES, another case where the key and the property
        // name differ.
        Warriors = TEXT_COLOR_NORMAL + Language.Get("MENU_BTN_HEROES");
        Armory = TEXT_COLOR_NORMAL + Language.Get("MENU_BTN_ARMORY");
        Abilities = TEXT_COLOR_NORMAL + Language.Get("MENU_BTN_ABILITIES");
        // The only prefixed caption that passes a second argument ("Menu") to Language.Get. If its
        // key is moved, this argument must be kept in step with wherever the key ends up.
        Amulets = TEXT_COLOR_NORMAL + Language.Get("MENU_BTN_AMULETS", "Menu");
        Battle = TEXT_COLOR_NORMAL + Language.Get("MENU_BTN_BATTLE");
        // No prefix from here on: each remaining caption stores the lookup result as returned.
        Activated = Language.Get("MENU_LABEL_ACTIVATED");
        Activate = Language.Get("MENU_LABEL_ACTIVATE");
        Coins = Language.Get("MENU_LABEL_COINS");
        Crystals = Language.Get("MENU_LABEL_CRYSTALS");
        Delivery = Language.Get("MENU_LABEL_DELIVERY");
        Fit = Language.Get("MENU_LABEL_FIT");
        Or = Language.Get("MENU_LABEL_OR");
        Upgrade = Language.Get("MENU_LABEL_UPGRADE");
        Accept = Language.Get("MENU_LABEL_ACCEPT");
        Decline = Language.Get("MENU_LABEL_DECLINE");
        // These five pass "Map Select" as the second argument. The one-argument calls depend on
        // whatever Language.Get does without it, so moving a key between the two forms can change
        // which text is found.
        MatchDeath = Language.Get("MATCHTYPE_DEATH", "Map Select");
        MatchTeam = Language.Get("MATCHTYPE_TEAM", "Map Select");
        MatchOrden = Language.Get("MATCHTYPE_ORDEN", "Map Select");
        PlayMatch = Language.Get("PLAYMATCH", "Map Select");
        MatchingOtherPlayers = Language.Get("MATCHING_OTHER", "Map Select");
        // Invite through Sound use single-argument lookups whose keys closely track the property
        // names.
        Invite = Language.Get("INVITE");
        InGameLanguage = Language.Get("LANGUAGE");
        MakeASuggestion = Language.Get("MAKE_A_SUGGESION");
        ReportAProblem = Language.Get("REPORT_A_PROBLEM");
        On = Language.Get("ON");
        Off = Language.Get("OFF");
        ControlAdjustments = Language.Get("CONTROL_ADJUSTMENTS");
        Music = Language.Get("MUSIC");
        Notification = Language.Get("NOTIFICATION");
        Sound = Language.Get("SOUND");
        // Global, Profile and Search are the three captions looked up with "Stat" as the second
        // argument.
        Global = Language.Get("GLOBAL", "Stat");
        Profile = Language.Get("PROFILE", "Stat");
        Search = Language.Get("SEARCH", "Stat");
        Title = Language.Get("TITLE");
        Collect = Language.Get("COLLECT");
        DailyPlayCombo = Language.Get("DAILY_PLAY_COMBO");
        // EveryDayCombo reads a longer key, COMBO_RECEIVE_BONUS_EVERY_DAY, so the key and the
        // property name differ here.
        EveryDayCombo = Language.Get("COMBO_RECEIVE_BONUS_EVERY_DAY");
        // The four login captions pass "LoginPopup". A key added to that group needs the same
        // second argument here to be found the same way.
        Later = Language.Get("LATER", "LoginPopup");
        Register = Language.Get("REGISTER", "LoginPopup");
        UserAlreadyExists = Language.Get("USER_ALREADY_EXISTS", "LoginPopup");
        LoginPlease = Language.Get("LOGIN_PLEASE", "LoginPopup");
        // The connection captions go back to the one-argument form.
        ConnectionLost = Language.Get("CONNECTION_LOST");
        Reconnect = Language.Get("RECONNECT");
        // The four captions with "PowerPopup" as the second argument. PowerPopupCaption reads the
        // generic key CAPTION, which only this argument ties to these captions.
        Freeze = Language.Get("FREEZE", "PowerPopup");
        Level = Language.Get("LEVEL", "PowerPopup");
        LeaveIt = Language.Get("LEAVE_IT", "PowerPopup");
        PowerPopupCaption = Language.Get("CAPTION", "PowerPopup");
        // Quiting through BtnShare use one-argument lookups.
        Quiting = Language.Get("QUITING");
        Continue = Language.Get("CONTINUE");
        Death = Language.Get("DEATH");
        GameOver = Language.Get("GAME_OVER");
        Kill = Language.Get("KILL");
        Quit = Language.Get("QUIT");
        // The only caption changed after lookup. string.ToUpper() with no arguments follows the
        // current culture's casing rules, so the result can depend on the device culture; under a
        // Turkish culture, for example, a lowercase i becomes a dotted capital İ.
        PauseScreenMessage = Language.Get("PAUSE_QUIT_LOSE_PROGR").ToUpper();
        BtnShare = Language.Get("BTN_SHARE");
        AssistedKills = Language.Get("ASSISTED_KILLS");
        // Last assignment. Name, Rank, Score, Killed, OneShootKills, ShootAccuracy and the popup
        // captions noted at their fields keep whatever value they already had.
        RoundDead = Language.Get("ROUND_DEAD");
    }

#region properties
    /// <summary>
    /// Each caption below is exposed twice. The ...Property getter hands out the Property object
    /// itself for code that needs the object. The string accessor reads with GetValue and writes
    /// with SetValue on that same object, so the two views cannot drift apart, since neither keeps
    /// its own copy.
    /// </summary>
    public EZData.Property<string> StatProperty { get { return _privateStatProperty; } }
    /// <summary>
    /// The string accessors go through the ...Property getter rather than the field, so changing
    /// what that getter returns would redirect both reads and writes.
    /// </summary>
    public string Stat
    {
        get { return StatProperty.GetValue(); }
        set { StatProperty.SetValue(value); }
    }

    public EZData.Property<string> OrdenProperty { get { return _privateOrdenProperty; } }
    public string Orden
    {
        get { return OrdenProperty.GetValue(); }
        set { OrdenProperty.SetValue(value); }
    }

    public EZData.Property<string> OptionsProperty { get { return _privateOptionsProperty; } }
    public string Options
    {
        get { return OptionsProperty.GetValue(); }
        set { OptionsProperty.SetValue(value); }
    }

    public EZData.Property<string> AboutProperty { get { return _privateAboutProperty; } }
    public string About
    {
        get { return AboutProperty.GetValue(); }
        set { AboutProperty.SetValue(value); }
    }

    public EZData.Property<string> NextProperty { get { return _privateNextProperty; } }
    public string Next
    {
        get { return NextProperty.GetValue(); }
        set { NextProperty.SetValue(value); }
    }

    public EZData.Property<string> WarriorsProperty { get { return _privateWarriorsProperty; } }
    public string Warriors
    {
        get { return WarriorsProperty.GetValue(); }
        set { WarriorsProperty.SetValue(value); }
    }

    public EZData.Property<string> ArmoryProperty { get { return _privateArmoryProperty; } }
    public string Armory
    {
        get { return ArmoryProperty.GetValue(); }
        set { ArmoryProperty.SetValue(value); }
    }

    public EZData.Property<string> AbilitiesProperty { get { return _privateAbilitiesProperty; } }
    public string Abilities
    {
        get { return AbilitiesProperty.GetValue(); }
        set { AbilitiesProperty.SetValue(value); }
    }

    public EZData.Property<string> AmuletsProperty { get { return _privateAmuletsProperty; } }
    public string Amulets
    {
        get { return AmuletsProperty.GetValue(); }
        set { AmuletsProperty.SetValue(value); }
    }

    /// <summary>
    /// Battle is the last of the ten prefixed captions. After UpdateLabels, its value starts with
    /// TEXT_COLOR_NORMAL.
    /// </summary>
    public EZData.Property<string> BattleProperty { get { return _privateBattleProperty; } }
    public string Battle
    {
        get { return BattleProperty.GetValue(); }
        set { BattleProperty.SetValue(value); }
    }

    /// <summary>
    /// Activated is the first caption stored without a prefix, so after UpdateLabels it equals the
    /// MENU_LABEL_ACTIVATED lookup exactly.
    /// </summary>
    public EZData.Property<string> ActivatedProperty { get { return _privateActivatedProperty; } }
    public string Activated
    {
        get { return ActivatedProperty.GetValue(); }
        set { ActivatedProperty.SetValue(value); }
    }

    public EZData.Property<string> ActivateProperty { get { return _privateActivateProperty; } }
    public string Activate
    {
        get { return ActivateProperty.GetValue(); }
        set { ActivateProperty.SetValue(value); }
    }

    public EZData.Property<string> CoinsProperty { get { return _privateCoinsProperty; } }
    public string Coins
    {
        get { return CoinsProperty.GetValue(); }
        set { CoinsProperty.SetValue(value); }
    }

    public EZData.Property<string> CrystalsProperty { get { return _privateCrystalsProperty; } }
    public string Crystals
    {
        get { return CrystalsProperty.GetValue(); }
        set { CrystalsProperty.SetValue(value); }
    }

    public EZData.Property<string> DeliveryProperty { get { return _privateDeliveryProperty; } }
    public string Delivery
    {
        get { return DeliveryProperty.GetValue(); }
        set { DeliveryProperty.SetValue(value); }
    }

    public EZData.Property<string> FitProperty { get { return _privateFitProperty; } }
    public string Fit
    {
        get { return FitProperty.GetValue(); }
        set { FitProperty.SetValue(value); }
    }

    public EZData.Property<string> OrProperty { get { return _privateOrProperty; } }
    public string Or
    {
        get { return OrProperty.GetValue(); }
        set { OrProperty.SetValue(value); }
    }

    public EZData.Property<string> UpgradeProperty { get { return _privateUpgradeProperty; } }
    public string Upgrade
    {
        get { return UpgradeProperty.GetValue(); }
        set { UpgradeProperty.SetValue(value); }
    }

    public EZData.Property<string> AcceptProperty { get { return _privateAcceptProperty; } }
    public string Accept
    {
        get { return AcceptProperty.GetValue(); }
        set { AcceptProperty.SetValue(value); }
    }

    public EZData.Property<string> DeclineProperty { get { return _privateDeclineProperty; } }
    public string Decline
    {
        get { return DeclineProperty.GetValue(); }
        set { DeclineProperty.SetValue(value); }
    }

    /// <summary>
    /// MatchDeath opens the "Map Select" group in UpdateLabels. It and the following four captions
    /// come from that lookup form.
    /// </summary>
    public EZData.Property<string> MatchDeathProperty { get { return _privateMatchDeathProperty; } }
    public string MatchDeath
    {
        get { return MatchDeathProperty.GetValue(); }
        set { MatchDeathProperty.SetValue(value); }
    }

    public EZData.Property<string> MatchTeamProperty { get { return _privateMatchTeamProperty; } }
    public string MatchTeam
    {
        get { return MatchTeamProperty.GetValue(); }
        set { MatchTeamProperty.SetValue(value); }
    }

    public EZData.Property<string> MatchOrdenProperty { get { return _privateMatchOrdenProperty; } }
    public string MatchOrden
    {
        get { return MatchOrdenProperty.GetValue(); }
        set { MatchOrdenProperty.SetValue(value); }
    }

    public EZData.Property<string> PlayMatchProperty { get { return _privatePlayMatchProperty; } }
    public string PlayMatch
    {
        get { return PlayMatchProperty.GetValue(); }
        set { PlayMatchProperty.SetValue(value); }
    }

    public EZData.Property<string> MatchingOtherPlayersProperty { get { return _privateMatchingOtherPlayersProperty; } }
    public string MatchingOtherPlayers
    {
        get { return MatchingOtherPlayersProperty.GetValue(); }
        set { MatchingOtherPlayersProperty.SetValue(value); }
    }

    public EZData.Property<string> InviteProperty { get { return _privateInviteProperty; } }
    public string Invite
    {
        get { return InviteProperty.GetValue(); }
        set { InviteProperty.SetValue(value); }
    }

	public EZData.Property<string> InGameLanguageProperty { get { return _privateInGameLanguageProperty; } }
	public string InGameLanguage
	{
		get { return InGameLanguageProperty.GetValue(); }
        set { InGameLanguageProperty.SetValue(value); }
	}

	public EZData.Property<string> MakeASuggestionProperty { get { return _privateMakeASuggestionProperty; } }
	public string MakeASuggestion
	{
		get { return MakeASuggestionProperty.GetValue(); }
        set { MakeASuggestionProperty.SetValue(value); }
	}

	public EZData.Property<string> ReportAProblemProperty { get { return _privateReportAProblemProperty; } }
	public string ReportAProblem
	{
		get { return ReportAProblemProperty.GetValue(); }
        set { ReportAProblemProperty.SetValue(value); }
	}

    public EZData.Property<string> OnProperty { get { return _privateOnProperty; } }
    public string On
    {
        get { return OnProperty.GetValue(); }
        set { OnProperty.SetValue(value); }
    }

    public EZData.Property<string> OffProperty { get { return _privateOffProperty; } }
    public string Off
    {
        get { return OffProperty.GetValue(); }
        set { OffProperty.SetValue(value); }
    }

	public EZData.Property<string> ControlAdjustmentsProperty { get { return _privateControlAdjustmentsProperty; } }
	public string ControlAdjustments
	{
		get { return ControlAdjustmentsProperty.GetValue(); }
        set { ControlAdjustmentsProperty.SetValue(value); }
	}

	public EZData.Property<string> MusicProperty { get { return _privateMusicProperty; } }
	public string Music
	{
		get { return MusicProperty.GetValue(); }
        set { MusicProperty.SetValue(value); }
	}

    public EZData.Property<string> NotificationProperty { get { return _privateNotificationProperty; } }
    public string Notification
    {
        get { return NotificationProperty.GetValue(); }
        set { NotificationProperty.SetValue(value); }
    }

    public EZData.Property<string> SoundProperty { get { return _privateSoundProperty; } }
    public string Sound
    {
        get { return SoundProperty.GetValue(); }
        set { SoundProperty.SetValue(value); }
    }

    /// <summary>
    /// Global is filled from key GLOBAL with "Stat" as the second argument, as are Profile and
    /// Search.
    /// </summary>
    public EZData.Property<string> GlobalProperty { get { return _privateGlobalProperty; } }
    public string Global
    {
        get { return GlobalProperty.GetValue(); }
        set { GlobalProperty.SetValue(value); }
    }

    public EZData.Property<string> ProfileProperty { get { return _privateProfileProperty; } }
    public string Profile
    {
        get { return ProfileProperty.GetValue(); }
        set { ProfileProperty.SetValue(value); }
    }

    public EZData.Property<string> SearchProperty { get { return _privateSearchProperty; } }
    public string Search
    {
        get { return SearchProperty.GetValue(); }
        set { SearchProperty.SetValue(value); }
    }

    public EZData.Property<string> TitleProperty { get { return _privateTitleProperty; } }
    public string Title
    {
        get { return TitleProperty.GetValue(); }
        set { TitleProperty.SetValue(value); }
    }

    public EZData.Property<string> CollectProperty { get { return _privateCollectProperty; } }
    public string Collect
    {
        get { return CollectProperty.GetValue(); }
        set { CollectProperty.SetValue(value); }
    }

    public EZData.Property<string> DailyPlayComboProperty { get { return _privateDailyPlayComboProperty; } }
    public string DailyPlayCombo
    {
        get { return DailyPlayComboProperty.GetValue(); }
        set { DailyPlayComboProperty.SetValue(value); }
    }

    public EZData.Property<string> EveryDayComboProperty { get { return _privateEveryDayComboProperty; } }
    public string EveryDayCombo
    {
        get { return EveryDayComboProperty.GetValue(); }
        set { EveryDayComboProperty.SetValue(value); }
    }

    /// <summary>
    /// Later is one of the four captions UpdateLabels fills with the "LoginPopup" argument.
    /// </summary>
    public EZData.Property<string> LaterProperty { get { return _privateLaterProperty; } }
    public string Later
    {
        get { return LaterProperty.GetValue(); }
        set { LaterProperty.SetValue(value); }
    }

    public EZData.Property<string> RegisterProperty { get { return _privateRegisterProperty; } }
    public string Register
    {
        get { return RegisterProperty.GetValue(); }
        set { RegisterProperty.SetValue(value); }
    }

	public EZData.Property<string> UserAlreadyExistsProperty { get { return _privateUserAlreadyExistsProperty; } }
	public string UserAlreadyExists
	{
		get { return UserAlreadyExistsProperty.GetValue(); }
        set { UserAlreadyExistsProperty.SetValue(value); }
	}

    public EZData.Property<string> LoginPleaseProperty { get { return _privateLoginPleaseProperty; } }
    public string LoginPlease
    {
        get { return LoginPleaseProperty.GetValue(); }
        set { LoginPleaseProperty.SetValue(value); }
    }

    public EZData.Property<string> ConnectionLostProperty { get { return _privateConnectionLostProperty; } }
    public string ConnectionLost
    {
        get { return ConnectionLostProperty.GetValue(); }
        set { ConnectionLostProperty.SetValue(value); }
    }

    public EZData.Property<string> ReconnectProperty { get { return _privateReconnectProperty; } }
    public string Reconnect
    {
        get { return ReconnectProperty.GetValue(); }
        set { ReconnectProperty.SetValue(value); }
    }

	/// <summary>
	/// UpdateLabels never assigns Full, so its bound label shows looked-up text only if a caller
	/// sets it here first.
	/// </summary>
	public EZData.Property<string> FullProperty { get { return _privateFullProperty; } }
	public string Full
	{
		get { return FullProperty.GetValue(); }
        set { FullProperty.SetValue(value); }
	}

    public EZData.Property<string> GoFightProperty { get { return _privateGoFightProperty; } }
    public string GoFight
    {
        get { return GoFightProperty.GetValue(); }
        set { GoFightProperty.SetValue(value); }
    }
    
    public EZData.Property<string> RefillProperty { get { return _privateRefillProperty; } }
    public string Refill
    {
        get { return RefillProperty.GetValue(); }
        set { RefillProperty.SetValue(value); }
    }

    public EZData.Property<string> WaitProperty { get { return _privateWaitProperty; } }
    public string Wait
    {
        get { return WaitProperty.GetValue(); }
        set { WaitProperty.SetValue(value); }
    }

    /// <summary>
    /// Not assigned by UpdateLabels, unlike PowerPopupCaption further down, which is filled from
    /// CAPTION with "PowerPopup".
    /// </summary>
    public EZData.Property<string> PotionPopupCaptionProperty { get { return _privatePotionPopupCaptionProperty; } }
    public string PotionPopupCaption
    {
        get { return PotionPopupCaptionProperty.GetValue(); }
        set { PotionPopupCaptionProperty.SetValue(value); }
    }

    public EZData.Property<string> FreezeProperty { get { return _privateFreezeProperty; } }
    public string Freeze
    {
        get { return FreezeProperty.GetValue(); }
        set { FreezeProperty.SetValue(value); }
    }

    /// <summary>
    /// Level reads key LEVEL with "PowerPopup" as the second argument.
    /// </summary>
    public EZData.Property<string> LevelProperty { get { return _privateLevelProperty; } }
    public string Level
    {
        get { return LevelProperty.GetValue(); }
        set { LevelProperty.SetValue(value); }
    }

    public EZData.Property<string> LeaveItProperty { get { return _privateLeaveItProperty; } }
    public string LeaveIt
    {
        get { return LeaveItProperty.GetValue(); }
        set { LeaveItProperty.SetValue(value); }
    }

    public EZData.Property<string> PowerPopupCaptionProperty { get { return _privatePowerPopupCaptionProperty; } }
    public string PowerPopupCaption
    {
        get { return PowerPopupCaptionProperty.GetValue(); }
        set { PowerPopupCaptionProperty.SetValue(value); }
    }

    public EZData.Property<string> QuitingProperty { get { return _privateQuitingProperty; } }
    public string Quiting
    {
        get { return QuitingProperty.GetValue(); }
        set { QuitingProperty.SetValue(value); }
    }

    public EZData.Property<string> ContinueProperty { get { return _privateContinueProperty; } }
    public string Continue
    {
        get { return ContinueProperty.GetValue(); }
        set { ContinueProperty.SetValue(value); }
    }

    public EZData.Property<string> DeathProperty { get { return _privateDeathProperty; } }
    public string Death
    {
        get { return DeathProperty.GetValue(); }
        set { DeathProperty.SetValue(value); }
    }

    public EZData.Property<string> GameOverProperty { get { return _privateGameOverProperty; } }
    public string GameOver
    {
        get { return GameOverProperty.GetValue(); }
        set { GameOverProperty.SetValue(value); }
    }

    public EZData.Property<string> KillProperty { get { return _privateKillProperty; } }
    public string Kill
    {
        get { return KillProperty.GetValue(); }
        set { KillProperty.SetValue(value); }
    }

    /// <summary>
    /// Holds whatever string is assigned to it. This class performs no lookup for Name, Rank or
    /// Score.
    /// </summary>
    public EZData.Property<string> NameProperty { get { return _privateNameProperty; } }
    public string Name
    {
        get { return NameProperty.GetValue(); }
        set { NameProperty.SetValue(value); }
    }

    public EZData.Property<string> RankProperty { get { return _privateRankProperty; } }
    public string Rank
    {
        get { return RankProperty.GetValue(); }
        set { RankProperty.SetValue(value); }
    }

    public EZData.Property<string> ScoreProperty { get { return _privateScoreProperty; } }
    public string Score
    {
        get { return ScoreProperty.GetValue(); }
        set { ScoreProperty.SetValue(value); }
    }

    public EZData.Property<string> QuitProperty { get { return _privateQuitProperty; } }
    public string Quit
    {
        get { return QuitProperty.GetValue(); }
        set { QuitProperty.SetValue(value); }
    }

    /// <summary>
    /// Writing here directly skips the upper-casing in UpdateLabels. Stored text is upper-case only
    /// when it came from that method.
    /// </summary>
    public EZData.Property<string> PauseScreenMessageProperty { get { return _privatePauseScreenMessageProperty; } }
    public string PauseScreenMessage
    {
        get { return PauseScreenMessageProperty.GetValue(); }
        set { PauseScreenMessageProperty.SetValue(value); }
    }

    public EZData.Property<string> BtnShareProperty { get { return _privateBtnShareProperty; } }
    public string BtnShare
    {
        get { return BtnShareProperty.GetValue(); }
        set { BtnShareProperty.SetValue(value); }
    }

    public EZData.Property<string> AssistedKillsProperty { get { return _privateAssistedKillsProperty; } }
    public string AssistedKills
    {
        get { return AssistedKillsProperty.GetValue(); }
        set { AssistedKillsProperty.SetValue(value); }
    }

	/// <summary>
	/// Killed, OneShootKills and ShootAccuracy change only when a caller assigns them here or
	/// through their Property objects.
	/// </summary>
	public EZData.Property<string> KilledProperty { get { return _privateKilledProperty; } }
	public string Killed
	{
		get { return KilledProperty.GetValue(); }
        set { KilledProperty.SetValue(value); }
	}

    public EZData.Property<string> OneShootKillsProperty { get { return _privateOneShootKillsProperty; } }
    public string OneShootKills
    {
        get { return OneShootKillsProperty.GetValue(); }
        set { OneShootKillsProperty.SetValue(value); }
    }

	public EZData.Property<string> ShootAccuracyProperty { get { return _privateShootAccuracyProperty; } }
	public string ShootAccuracy
	{
		get { return ShootAccuracyProperty.GetValue(); }
        set { ShootAccuracyProperty.SetValue(value); }
	}
    
    /// <summary>
    /// The last caption UpdateLabels fills, from key ROUND_DEAD, stored without prefix or case
    /// change.
    /// </summary>
    public EZData.Property<string> RoundDeadProperty { get { return _privateRoundDeadProperty; } }
    public string RoundDead
    {
        get { return RoundDeadProperty.GetValue(); }
        set { RoundDeadProperty.SetValue(value); }
    }
#endregion
}
