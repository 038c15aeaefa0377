/*
 * Drives a tournament leaderboard screen. It holds EZData properties that the UI binds to, picks a
 * loader for the current tournament type (global, class or clan), loads the player's row and the
 * top list, and builds reward tiers from static data. SwitchTo and the OnBest* handlers change the
 * type and call ReloadLeaderboard. ReloadLeaderboard reloads the data, rebuilds the tiers,
 * highlights the tier that holds the player's place and rewrites the shown place. Initialize must
 * run first because it sets the starting type, registers with NotifyHandler and fills the titles
 * and rewards. Collectable rewards and their popups come from the injected
 * TournamentRewardContext.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Db.Model.Services;
using QuaneRel.Leaderboards;
using QuaneRel.Leaderboards.Loaders;
using QuaneRel.UI.Menu.Tables;
using QuaneRel.Utils;
using Ninject;
using UnityClient;
using UnityClient.Common;
using UnityEngine;

namespace QuaneRel.Leaderboards
{
    /// <summary>
    /// Because the second argument is true, any reference to this type from other code is a compile
    /// error, not a warning.
    /// </summary>
    [Obsolete("Postponed", true)]
    public class TournamentLeaderboardContext : AbstractLeaderboard, IInitializable, INotifiable
    {
        #region private

        /// <summary>
        /// Each private EZData field backs a pair of public members below: the property object,
        /// which the UI binds to, and a plain value accessor that reads and writes through it.
        /// </summary>
        private readonly EZData.Property<String> _privateClassTournamentTimeProperty = new EZData.Property<String>();
        private readonly EZData.Property<String> _privateGlobalTournamentTimeProperty = new EZData.Property<String>();
        private readonly EZData.Property<String> _privateClanTournamentTimeProperty = new EZData.Property<String>();
        private readonly EZData.Property<String> _privateTournamentDescriptionProperty = new EZData.Property<String>();
        private readonly EZData.Property<int> _privateCurrentTournamentSelectedProperty = new EZData.Property<int>();
        private readonly EZData.Property<String> _privateClassTournamentTitleProperty = new EZData.Property<String>();
        private readonly EZData.Property<String> _privateGlobalTournamentTitleProperty = new EZData.Property<String>();
        private readonly EZData.Property<String> _privateClanTournamentTitleProperty = new EZData.Property<String>();
        private readonly EZData.Property<int> _privateNeedToExpandProperty = new EZData.Property<int>();
        private readonly EZData.Property<String> _privateTableTitleProperty = new EZData.Property<String>();
        private readonly EZData.Property<bool> _privateMyInfoVisibleProperty = new EZData.Property<bool>();
        /// <summary>
        /// Holds the reward tiers for the current tournament type, one item per "a-b places" range.
        /// FillRewardItems clears and refills it.
        /// </summary>
        private readonly EZData.Collection<UIRewardItem> _privateUIRewards = new EZData.Collection<UIRewardItem>(false);
        private readonly EZData.Property<bool> _privateIsIndividualProperty = new EZData.Property<bool>();
        private readonly EZData.Property<int> _privateNotificationsProperty = new EZData.Property<int>();

        #endregion

        public Action ManualSwitch;

        [Inject]
        public TournamentRewardContext TournamentRewardContext { get; set; }

        /// <summary>
        /// If set, it is called at the end of each ReloadTournamentType with the type that is now
        /// current.
        /// </summary>
        public Action<TournamentType> Varify = null;

        #region Props

        LeaderboardsContext.SearchTypes lastLoadedType;
        public TournamentType CurrentTournamentType { get { return _currentTournamentType; } }


        public EZData.Property<string> ClassTournamentTimeProperty
        {
            get { return this._privateClassTournamentTimeProperty; }
        }

        public String ClassTournamentTime
        {
            get { return this.ClassTournamentTimeProperty.GetValue(); }
            set { this.ClassTournamentTimeProperty.SetValue(value, false); }
        }

        public EZData.Property<string> GlobalTournamentTimeProperty
        {
            get { return this._privateGlobalTournamentTimeProperty; }
        }

        public String GlobalTournamentTime
        {
            get { return this.GlobalTournamentTimeProperty.GetValue(); }
            set { this.GlobalTournamentTimeProperty.SetValue(value, false); }
        }

        public EZData.Property<string> ClanTournamentTimeProperty
        {
            get { return this._privateClanTournamentTimeProperty; }
        }

        public String ClanTournamentTime
        {
            get { return this.ClanTournamentTimeProperty.GetValue(); }
            set { this.ClanTournamentTimeProperty.SetValue(value, false); }
        }

        public EZData.Property<string> TournamentDescriptionProperty
        {
            get { return this._privateTournamentDescriptionProperty; }
        }

        public String TournamentDescription
        {
            get { return this.TournamentDescriptionProperty.GetValue(); }
            set { this.TournamentDescriptionProperty.SetValue(value, false); }
        }

        public EZData.Property<int> CurrentTournamentSelectedProperty
        {
            get { return this._privateCurrentTournamentSelectedProperty; }
        }

        public int CurrentTournamentSelected
        {
            get { return this.CurrentTournamentSelectedProperty.GetValue(); }
            set { this.CurrentTournamentSelectedProperty.SetValue(value, false); }
        }

        public EZData.Property<string> ClassTournamentTitleProperty
        {
            get { return this._privateClassTournamentTitleProperty; }
        }

        public String ClassTournamentTitle
        {
            get { return this.ClassTournamentTitleProperty.GetValue(); }
            set { this.ClassTournamentTitleProperty.SetValue(value, false); }
        }

        public EZData.Property<string> GlobalTournamentTitleProperty
        {
            get { return this._privateGlobalTournamentTitleProperty; }
        }

        public String GlobalTournamentTitle
        {
            get { return this.GlobalTournamentTitleProperty.GetValue(); }
            set { this.GlobalTournamentTitleProperty.SetValue(value, false); }
        }

        public EZData.Property<string> ClanTournamentTitleProperty
        {
            get { return this._privateClanTournamentTitleProperty; }
        }

        public String ClanTournamentTitle
        {
            get { return this.ClanTournamentTitleProperty.GetValue(); }
            set { this.ClanTournamentTitleProperty.SetValue(value, false); }
        }

        public EZData.Property<int> NeedToExpandProperty
        {
            get { return this._privateNeedToExpandProperty; }
        }

        /// <summary>
        /// Holds either 0 or the int value of a tournament type. SwitchTo alternates it between the
        /// two when the same type is chosen again.
        /// </summary>
        public int NeedToExpand
        {
            get { return this.NeedToExpandProperty.GetValue(); }
            set { this.NeedToExpandProperty.SetValue(value, false); }
        }

        public EZData.Property<string> TableTitleProperty
        {
            get { return this._privateTableTitleProperty; }
        }

        public String TableTitle
        {
            get { return this.TableTitleProperty.GetValue(); }
            set { this.TableTitleProperty.SetValue(value, false); }
        }

        public EZData.Property<bool> MyInfoVisibleProperty
        {
            get { return this._privateMyInfoVisibleProperty; }
        }
        public bool MyInfoVisible
        {
            get { return this.MyInfoVisibleProperty.GetValue(); }
            set { this.MyInfoVisibleProperty.SetValue(value, false); }
        }

        public EZData.Collection<UIRewardItem> UIRewards
        {
            get { return this._privateUIRewards; }
        }

        public EZData.Property<bool> IsIndividualProperty
        {
            get { return this._privateIsIndividualProperty; }
        }
        public bool IsIndividual
        {
            get { return this.IsIndividualProperty.GetValue(); }
            set { this.IsIndividualProperty.SetValue(value, false); }
        }

        #endregion

        #region Fields

        private readonly INetworkManager _networkManager;
        private readonly LeaderboardCycleCollectionHandler _cycleCollectionHandler;
        /// <summary>
        /// This value decides the loader, description, reward filter and which collect popup may
        /// appear. Change it through SwitchTo so the leaderboard reloads to match.
        /// </summary>
        private TournamentType _currentTournamentType;
        private LeaderboardsGridController _leaderboardGrid;
        private readonly TournamentTopLoader _tournamentTopLoader;

        #endregion

        #region Constructors

        /// <summary>
        /// Keeps its own references to the network manager and cycle handler as well as passing
        /// them to the base. tournamentTopLoader is handed to every loader created in this class.
        /// </summary>
        public TournamentLeaderboardContext(INetworkManager networkManager, LeaderboardCycleCollectionHandler cycleCollectionHandler, LeaderboardsContext leaderboardsContext, LastLoadTimeHandler lastLoadTimeHandler, TournamentTopLoader tournamentTopLoader)
            : base(networkManager, cycleCollectionHandler, leaderboardsContext, lastLoadTimeHandler)
        {
            _networkManager = networkManager;
            _cycleCollectionHandler = cycleCollectionHandler;
            _tournamentTopLoader = tournamentTopLoader;
        }

        #endregion

        #region Refresh
        /// <summary>
        /// Looks up the grid on first read and caches it. GameObject.Find only finds active
        /// objects, so "Tournament Table" must be present and active in the scene on first access.
        /// </summary>
        public override LeaderboardsGridController LeaderboardGrid
        {
            get
            {
                if (_leaderboardGrid == null)
                {
                    _leaderboardGrid = GameObject.Find("Tournament Table").GetComponentInChildren<LeaderboardsGridController>();
                }
                return _leaderboardGrid;
            }
        }

        /// <summary>
        /// The type is set before ReloadTournamentType and FillRewardItems run, because both read
        /// it to choose descriptions and reward filters.
        /// </summary>
        public void Initialize()
        {
            // TournamentRewardContext passes this same string to NotifyHandler.Notify when new
            // rewards arrive.
            Qualifier = "Tournaments";
            _currentTournamentType = TournamentType.Global;
            CurrentTournamentSelected = 1;
            NotifyHandler.Add(this);
            MyInfoVisible = true;
            ReloadTournamentType();
            FillRewardItems();
            InitTournamentTypesInfo();
        }

        private void InitTournamentTypesInfo()
        {
            GlobalTournamentTitle = "Best player";
            ClassTournamentTitle = "Best class";
            ClanTournamentTitle = "Best clans";
        }

        /// <summary>
        /// Loads data for the base's current search type, then refreshes the rewards and the
        /// displayed place. Individual search allows only the Global and Class types; Orden search
        /// allows only Clan. A search type other than these two skips loading but still runs the
        /// reward and place steps.
        /// </summary>
        protected override void ReloadLeaderboard()
        {
            LeaderboardsContext.SearchTypes type = LeaderboardsContext.CurSearchType;

            switch (type)
            {
                case LeaderboardsContext.SearchTypes.Individual:
                    // When the type does not fit individual search, SwitchTo(Global) stores the
                    // new type and calls this method again. The return stops the outer call from
                    // repeating the load and reward work.
                    if (_currentTournamentType != TournamentType.Global && _currentTournamentType != TournamentType.Class)
                    {
                        SwitchTo(TournamentType.Global);
                        return;
                    }
                    InitLoaderForIndividual();
                    Loader.LoadMyData(UserOpenDelegate);
                    Loader.LoadAll(UserOpenDelegate);
                    LastLoadedType = LeaderboardsContext.SearchTypes.Individual;
                    break;
                case LeaderboardsContext.SearchTypes.Orden:
                    if (_currentTournamentType != TournamentType.Clan)
                    {
                        SwitchTo(TournamentType.Clan);
                        return;
                    }
                    // A new guild loader is built on every reload, so no loader state carries over
                    // between reloads.
                    Loader = new TournamentGuildsLoader(_networkManager, _tournamentTopLoader);
                    InitLoader();
                    // Outside a guild nothing is loaded and the player's row is hidden instead.
                    if (_networkManager.Client.MasterService.GuildService.InGuild)
                    {
                        Loader.LoadMyData(GuildOpenDelegate);
                        Loader.LoadAll(GuildOpenDelegate);
                    }
                    else
                    {
                        MyInfoVisible = false;
                    }
                    LastLoadedType = LeaderboardsContext.SearchTypes.Orden;
                    break;
            }

            // ReloadTournamentType refills UIRewards. Any green markup that the previous reload
            // put on a Condition is therefore gone before the tier search below.
            CheckForCollectableRewards();
            ReloadTournamentType();

            // An empty place becomes "0", so the conversion below always gets a number.
            if (string.IsNullOrEmpty(MyData.Number))
            {
                MyData.Number = "0";
            }

            // Trim removes '+' and spaces, so a value this method wrote earlier, such as "50+",
            // parses back as 50.
            int place = Convert.ToInt32(MyData.Number.Trim('+', ' '));
            // A place of 0 becomes 5000. With tiers that end at 50, 5000 falls in no tier and is
            // later shown as "50+".
            place = (place == 0) ? 5000 : place;

            UIRewardItem rewardItem = null;
            for (int i = 0, len = UIRewards.Count; i < len; i++)
            {
                UIRewardItem item = UIRewards.GetItem(i);
                // Conditions have the form "a-b places". Splitting on '-' and ' ' into at most
                // three parts gives ["a", "b", "places"], so data[Length - 2] is the upper bound
                // b.
                String[] data = item.Condition.Split(new[] { '-', ' ' }, 3);
                // Keeps the tier whose lower and upper places enclose the player's place. With
                // tiers 1-1, 2-10 and 11-50 and place 12, 11-50 is chosen. With place 1, only 1-1
                // matches.
                if (place >= Convert.ToInt32(data[0]) && place <= Convert.ToInt32(data[data.Length - 2]))
                {
                    rewardItem = item;
                }
            }

            // Wraps the matched condition in the DialogPopup.GREEN and ENDCLR colour markers. Only
            // one tier is marked, because the search keeps the last match.
            if (rewardItem != null)
                rewardItem.Condition = DialogPopup.GREEN + rewardItem.Condition + DialogPopup.ENDCLR;

            if (UIRewards != null && UIRewards.Count > 0)
            {
                // The last tier's upper bound is the highest rewarded place. With last tier 11-50,
                // place 12 shows "12" and place 5000 shows "50+".
                String[] data = UIRewards.GetItem(UIRewards.Count - 1).Condition.Split(new[] { '-', ' ' }, 3);
                int minValue = Convert.ToInt32(data[data.Length - 2]);
                MyData.Number = place <= minValue ? place.ToString() : (minValue + "+");
            }
            else
            {
                // With no tiers, "+" is always appended, for example "5000+" when the place was
                // unknown.
                MyData.Number = place + "+";
            }
        }

        /// <summary>
        /// Global gets the XP loader and Class gets the character loader, each with its own table
        /// title. For any other type, Loader is left as it was and InitLoader still runs.
        /// </summary>
        private void InitLoaderForIndividual()
        {
            if (_currentTournamentType == TournamentType.Global)
            {
                Loader = new TournamentByXpUsersLoader(_networkManager, _tournamentTopLoader);
                TableTitle = "Global tournament";
            }
            else if (_currentTournamentType == TournamentType.Class)
            {
                Loader = new TournamentByCharacterUsersLoader(_networkManager, _tournamentTopLoader);
                TableTitle = "Archers tournaments";
            }
            InitLoader();
        }

        /// <summary>
        /// Sets the description and IsIndividual for the current type. Any type other than Global
        /// or Class is treated as clan and also sets the table title. Then it rebuilds the reward
        /// tiers and raises Varify.
        /// </summary>
        private void ReloadTournamentType()
        {
            if (_currentTournamentType == TournamentType.Global)
            {
                TournamentDescription = "Global tournament";
                IsIndividual = true;

            }
            else if (_currentTournamentType == TournamentType.Class)
            {
                TournamentDescription = "Class tournament";
                IsIndividual = true;

            }
            else
            {
                TournamentDescription = "Clan tournament";
                TableTitle = "Clans tournament";
                IsIndividual = false;
            }
            FillRewardItems();

            if (Varify != null)
            {
                Varify(_currentTournamentType);
            }
        }

        #endregion

        #region Rewards
        /// <summary>
        /// Returns early when no reward list has entries. Otherwise it asks for the popup only when
        /// the list for the current type is non-empty, so a reward of another type waits until the
        /// player switches to that type.
        /// </summary>
        public void CheckForCollectableRewards() // вызываем каждый раз при открытии турнирного окна
        {
            if (!TournamentRewardContext.HasCollectableRewards())
            {
                return;
            }

            SimpleLogger.Logger.Log("Have rewards");
            switch (_currentTournamentType)
            {
                case TournamentType.Global:
                    if (TournamentRewardContext.GlobalRewards.Any())
                        TournamentRewardContext.TryToShowCollectPopup(_currentTournamentType);
                    break;

                case TournamentType.Class:
                    if (TournamentRewardContext.ClassRewards.Any())
                        TournamentRewardContext.TryToShowCollectPopup(_currentTournamentType);
                    break;

                case TournamentType.Clan:
                    if (TournamentRewardContext.ClanRewards.Any())
                        TournamentRewardContext.TryToShowCollectPopup(_currentTournamentType);
                    break;
            }
        }

        #endregion

        /// <summary>
        /// Choosing the current type again does not reload; it only alternates NeedToExpand between
        /// the type's int value and 0. A different type is stored, clears the expansion, sets the
        /// selection to the type's int value, shows the player's row again and reloads everything.
        /// The switch is logged in both cases.
        /// </summary>
        public void SwitchTo(TournamentType newType)
        {
            if (_currentTournamentType == newType)
            {
                this.NeedToExpand = this.NeedToExpand != (int)newType ? (int)newType : 0;
            }
            else
            {
                _currentTournamentType = newType;
                this.NeedToExpand = 0;
                CurrentTournamentSelected = (int)newType;

                MyInfoVisible = true;

                ReloadLeaderboard();
            }

            SimpleLogger.Logger.Log("Switch to:" + newType);
        }

        #region Fill Panels
        /// <summary>
        /// Builds contiguous place ranges from the static rewards of the current type; Clan maps to
        /// the Guild reward type. For example, positions 1, 10 and 50 give "1-1 places", "2-10
        /// places" and "11-50 places".
        /// </summary>
        private void FillRewardItems()
        {
            UIRewards.Clear();

            List<TournamentReward> dbRewards;

            switch (_currentTournamentType)
            {
                case TournamentType.Global:
                    dbRewards = StaticDataService.Instance.TournamentRewards.Where(x => x.Type == TournamentReward.TournamentRewardType.Global).ToList();
                    break;
                case TournamentType.Class:
                    dbRewards = StaticDataService.Instance.TournamentRewards.Where(x => x.Type == TournamentReward.TournamentRewardType.Class).ToList();
                    break;
                case TournamentType.Clan:
                    dbRewards = StaticDataService.Instance.TournamentRewards.Where(x => x.Type == TournamentReward.TournamentRewardType.Guild).ToList();
                    break;
                default:
                    dbRewards = new List<TournamentReward>();
                    break;
            }

            // Sorting by Position makes the ranges ascend. prevPlace tracks the first place that
            // no earlier range covers.
            dbRewards.Sort((a, b) => a.Position.CompareTo(b.Position));

            int prevPlace = 1;
            for (int i = 0; i < dbRewards.Count; i++)
            {
                UIRewardItem item = new UIRewardItem(); ;

                // Mathf.Max keeps the upper bound from falling below the lower one. Positions 10
                // and 10 give "1-10" and then "11-11".
                item.Condition = prevPlace.ToString() + "-" + Mathf.Max(dbRewards[i].Position, prevPlace) + " places";

                ParseReward(dbRewards[i].Reward, ref item);
                UIRewards.Add(item);

                prevPlace = dbRewards[i].Position + 1;
            }
        }

        /// <summary>
        /// Checks the reward fields in a fixed order, and the first one set decides the icon and
        /// title; later fields are ignored. Coins use the gold icon and Gold uses the crystals
        /// icon. If no field is set, the item keeps its fields as created.
        /// </summary>
        private void ParseReward(Reward reward, ref UIRewardItem item)
        {
            if (reward == null)
            {
                item.Icon = "bonus_red-button";
                item.Title = "Undefined";

                return;
            }

            if (reward.TournamentGoblet)
            {
                item.Icon = RewardParser.GetSpriteBase(CollectedPopup.Item.Goblet);
                item.Title = "Goblet";
                return;
            }

            if (reward.Coins > 0)
            {
                item.Icon = RewardParser.GetSpriteBase(CollectedPopup.Item.Gold);
                item.Title = reward.Coins + " coins";
                return;
            }

            if (reward.Gold > 0)
            {
                item.Icon = RewardParser.GetSpriteBase(CollectedPopup.Item.Crystals);
                item.Title = reward.Gold + " crystals";
                return;
            }

            if (reward.AbilityId > 0)
            {
                // The ability icon name is the base sprite name followed by the lower-cased class
                // name for that ability.
                item.Icon = RewardParser.GetSpriteBase(CollectedPopup.Item.Ability) + RewardParser.GetClassNameByAbilityId(reward.AbilityId).ToLower();
                item.Title = RewardParser.GetAbilityNameById(reward.AbilityId);
                if (reward.SomeAbilityBonusUsages > 0)
                    item.Title += " x" + reward.SomeAbilityBonusUsages;
                return;
            }

            if (reward.NextCharacterUnlock)
            {
                // The next hero's class is found at index character count plus one. A user with 2
                // characters gets Classes[3].
                int charClassId = _networkManager.Client.User.DbEntity.Characters.Count;
                CharacterClass characterClass = _networkManager.Client.StaticData.Classes[charClassId + 1];
                item.Icon = RewardParser.GetSpriteBase(CollectedPopup.Item.NextHero) + characterClass.Name.ToLower();
                item.Title = "Next hero";
                return;
            }

            if (reward.UnlockClassId > 0)
            {
                item.Icon = RewardParser.GetSpriteBase(CollectedPopup.Item.CharacterUnlock) + _networkManager.Client.StaticData.Classes[(int)reward.UnlockClassId].Name.ToLower();
                item.Title = "Unlock hero";
                return;
            }
            if (reward.AbilityBonusSlotTime > 0)
            {
                item.Icon = RewardParser.GetSpriteBase(CollectedPopup.Item.Slot);
                item.Title = reward.AbilityBonusSlotTime.ToString();
                return;
            }
            if (reward.BonusRefill)
            {
                item.Icon = RewardParser.GetSpriteBase(CollectedPopup.Item.Refill);
                item.Title = "Refill";
                return;
            }
        }
        #endregion

        #region Action

        /// <summary>
        /// Each tab handler goes through SwitchTo, so clicking the tab already shown alternates
        /// NeedToExpand instead of reloading.
        /// </summary>
        public void OnBestClass()
        {
            SwitchTo(TournamentType.Class);
        }

        public void OnBestPlayer()
        {
            SwitchTo(TournamentType.Global);

        }

        public void OnBestClan()
        {
            SwitchTo(TournamentType.Clan);
        }

        /// <summary>
        /// Chooses the delegates from the LastLoadedType that ReloadLeaderboard stored. Any value
        /// other than Individual loads with the guild open delegate only.
        /// </summary>
        public void ShowTable()
        {
            LeaderboardsContext.TournamentTableVisible = true;
            if (LastLoadedType == LeaderboardsContext.SearchTypes.Individual)
            {
                LoadLeaderboard(UserOpenDelegate, UserInviteDelegate);
            }
            else
            {
                LoadLeaderboard(GuildOpenDelegate);
            }
        }

        public void CloseTable()
        {
            LeaderboardsContext.TournamentTableVisible = false;
        }

        #endregion

        #region Notify

        [Inject]
        public NotifyHandler NotifyHandler { get; set; }
        public string Qualifier { get; set; }

        public EZData.Property<int> NotificationsProperty
        {
            get { return this._privateNotificationsProperty; }
        }
        public int Notifications
        {
            get { return this.NotificationsProperty.GetValue(); }
            set { this.NotificationsProperty.SetValue(value, false); }
        }

        /// <summary>
        /// Recounted from zero on each call: one for class rewards present and one for global
        /// rewards present, giving 0 to 2. Clan rewards are not part of the count.
        /// </summary>
        public void CheckNotification()
        {
            SimpleLogger.Logger.Log("Tournaments recieved Notify");
            Notifications = 0;

            Notifications += TournamentRewardContext.ClassRewards.Any() ? 1 : 0;
            Notifications += TournamentRewardContext.GlobalRewards.Any() ? 1 : 0;
        }

        #endregion
    }
}
