/*
 * Keeps the player's collectable tournament rewards, grouped into class, global and clan lists,
 * and runs the collect flow for them. The constructor subscribes to the tournament service's
 * restart event. Each restart refetches the reward records, parses every record's three rewards
 * into the lists and notifies "Tournaments" through NotifyHandler. TryToShowCollectPopup remembers
 * a type and opens a dialog; its Collect button moves that type's list into CollectedPopup, sends
 * collect requests and clears the list. Dispose clears the lists and unsubscribes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using EZData;
using QuaneRel.Client.Tournaments;
using QuaneRel.Shared;
using Ninject;
using UnityClient;
using QuaneRel.Utils;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Db.Model.Services;
using UnityEngine;

namespace QuaneRel.Leaderboards
{
    [Obsolete("Postponed", true)]
    public class TournamentRewardContext : EZData.Context, IInitializable, IDisposable
    {
        #region Fields

        private readonly INetworkManager _networkManager;
        private readonly RewardParser _parser;

        private List<CollectedItemInfo> _classRewards = new List<CollectedItemInfo>();
        private List<CollectedItemInfo> _globalRewards = new List<CollectedItemInfo>();
        private List<CollectedItemInfo> _clanRewards = new List<CollectedItemInfo>();

        /// <summary>
        /// Holds the records from the last fetch. SendRequestToServerForCollect and
        /// GetTournamentPlaceByType read them, so TryGetTournamentRewards must run before either.
        /// </summary>
        private UserTournamentNewRewards[] collectableRewards;
        
        //stub info
        bool isStubResults = false;
        /// <summary>
        /// Canned results are returned only while both flags are true. A collect in stub mode
        /// clears this flag, so the next fetch reads the service again.
        /// </summary>
        bool canGetStubResults = false;
        #endregion

        #region Ctor

        public TournamentRewardContext(INetworkManager networkManager, RewardParser parser)
        {
            _networkManager = networkManager;
            _parser = parser;
            _networkManager.Client.MasterService.TournamentService.OnTournamentRestarted += RewardHandler;
        }

        /// <summary>
        /// This context and the leaderboard context reach each other through injected properties
        /// rather than constructor arguments.
        /// </summary>
        [Inject]
        public TournamentLeaderboardContext TurnamentLeaderboard { get; set; }

        [Inject]
        public CollectedPopup CollectedPopup { get; set; }

        [Inject]
        public NotifyHandler NotifyHandler{ get; set; }

        [Inject]
        public DialogPopup dialogPopup { get; set; }
        #endregion

        public List<CollectedItemInfo> ClassRewards
        {
            get { return _classRewards; }
        }

        public List<CollectedItemInfo> GlobalRewards
        {
            get { return _globalRewards; }
        }

        public List<CollectedItemInfo> ClanRewards
        {
            get { return _clanRewards; }
        }

        private void RewardHandler(TournamentService sender, TournamentService.TournamentRestartedEventArgs args)
        {
            TryGetTournamentRewards();
        }

        public void Initialize()
        {
        }

        /// <summary>
        /// Returns the single canned record only while both stub flags are set. Otherwise it
        /// returns the tournament service's CollectableRewards.
        /// </summary>
        private UserTournamentNewRewards[] GetStubResults()
        {
            //testing stub
            if (isStubResults && canGetStubResults)
            {
                UserTournamentNewRewards[] results = new UserTournamentNewRewards[1];
                results[0] = new UserTournamentNewRewards()
                {
                    ClassPosition = 52,
                    ClassReward = new Reward { Gold = 55},
                    ClassRewardCollected = false,

                    GlobalPosition = 2,
                    GlobalReward = new Reward { TournamentGoblet = true },
                    GlobalRewardCollected = false,
                };
                return results;
            }
            else
                return _networkManager.Client.MasterService.TournamentService.CollectableRewards;
        }

        /// <summary>
        /// Reset runs first, so a refetch replaces the lists instead of adding to them. Each record
        /// can add to any of the three lists, and null rewards are skipped.
        /// </summary>
        public void TryGetTournamentRewards()
        {
            Reset();
            collectableRewards = GetStubResults();

            foreach (var reward in collectableRewards)
            {
                if (reward.ClassReward != null)
                {
                    var parsed = _parser.Parse(reward.ClassReward, true);
                    _classRewards.AddRange(parsed);
                }
                if (reward.GlobalReward != null)
                {
                    var parsed = _parser.Parse(reward.GlobalReward, true);
                    _globalRewards.AddRange(parsed);
                }
                if (reward.GuildReward != null)
                {
                    var parsed = _parser.Parse(reward.GuildReward, true);
                    _clanRewards.AddRange(parsed);
                }
            }
            ApplyRewards();
            
            SimpleLogger.Logger.Log("TryGetTournamentRewards");
        }

        private void ApplyRewards()
        {
            NotifyHandler.Notify("Tournaments");
        }

        public bool HasCollectableRewards()
        {
            return _classRewards.Count > 0 || _globalRewards.Count > 0 || _clanRewards.Count > 0;
        }

        /// <summary>
        /// Items go to CollectedPopup before the list is cleared. After clearing,
        /// HasCollectableRewards and the leaderboard's count no longer see that type. For Global or
        /// Class, if the other of those two lists still has rewards, ManualSwitchTournamentTypes is
        /// added to the popup's OnClose. An empty list logs an error and does nothing else.
        /// </summary>
        public void Collect(TournamentType type)
        {
            switch (type)
            {
                case TournamentType.Global:
                    if (!this.GlobalRewards.Any())
                    {
                        Debug.LogError("You are trying to collect nonexistent GLOBAL reward");
                        return;
                    }
                    foreach (var item in this.GlobalRewards)
                    {
                        this.CollectedPopup.AddItem(item);
                    }
                    SendRequestToServerForCollect(true, false, false);
					this.CollectedPopup.Show();
                    GlobalRewards.Clear();
                    if (ClassRewards.Any())
                    {
                        CollectedPopup.OnClose += ManualSwitchTournamentTypes;
                    }
                    break;

                case TournamentType.Class:
                    if (!this.ClassRewards.Any())
                    {
                        Debug.LogError("You are trying to collect nonexistent CLASS reward");
                        return;
                    }
                    foreach (var item in this.ClassRewards)
                    {
                        this.CollectedPopup.AddItem(item);
                    }
                    SendRequestToServerForCollect(false, true, false);
					this.CollectedPopup.Show();
                    ClassRewards.Clear();
                    if (GlobalRewards.Any())
                    {
                        CollectedPopup.OnClose += ManualSwitchTournamentTypes;
                    }
                    break;

                case TournamentType.Clan:
                    if (!this.ClanRewards.Any())
                    {
                        Debug.LogError("You are trying to collect nonexistent CLAN reward");
                        return;
                    }
                    foreach (var item in this.ClanRewards)
                    {
                        this.CollectedPopup.AddItem(item);
                    }
                    SendRequestToServerForCollect(false, false, true);
					this.CollectedPopup.Show();
                    ClanRewards.Clear();
                    break;

                default:
                    Debug.LogError("Unhandled Collect error!");
                    return;
            }
        }

        /// <summary>
        /// Sends one request per fetched record, with only the chosen type's flag true; the replies
        /// are only logged. In stub mode no request is sent, and canGetStubResults is cleared
        /// instead.
        /// </summary>
        private void SendRequestToServerForCollect(bool global, bool className, bool clan)
        {
            if (isStubResults)
                canGetStubResults = false;
            else {
                foreach (var reward in collectableRewards)
                {
                    _networkManager.Client.MasterService.TournamentService.Collect(reward, global, className,
                        clan, false, false, false, false)
                    .OnReceived += (result) =>
                    {
                        if (result.HasResult)
                        {
                            SimpleLogger.Logger.Log(result.Result.ToString());
                        }
                    };
                }
            }
        }

        #region Manual Switch

        private void ManualSwitchTournamentTypes()
        {
        }

        #endregion

        #region Explanation Popup

        /// <summary>
        /// Отображает сообщение о назначенной в предыдущий турнир награде
        /// </summary>
        public void TryToShowCollectPopup(TournamentType type)
        {
            // Stored so that OnCollectClicked, which the dialog calls later, knows which list to
            // collect.
            _typeToColllect = type;

            var place = GetTournamentPlaceByType(type);

            const string RESPONSE_TOURNAMENTS = "Congratulations! You've took {0} place in the {1} Tournament\nTake your reward";

            var response = String.Format(RESPONSE_TOURNAMENTS, place, type.ToString());

            dialogPopup.Init(OnCollectClicked, DialogPopup.ButtonColor.BLUE);
            dialogPopup.Show(response, true, "Collect");
        }

        private TournamentType _typeToColllect;

        private bool OnCollectClicked()
        {
            Collect(_typeToColllect);
            // Recounts the leaderboard's Notifications now that the collected list is empty.
            TurnamentLeaderboard.CheckNotification();
            return true;
        }

        /// <summary>
        /// Reads the place from the first fetched record only. A type other than the three known
        /// ones yields "-1".
        /// </summary>
        private string GetTournamentPlaceByType(TournamentType type)
        {
            string place = "-1";
            switch (type)
            {
                case TournamentType.Global:
                    int placeR1 = this.collectableRewards[0].GlobalPosition;
                    place = placeR1.ToString();
                    break;

                case TournamentType.Class:
                    int placeR2 = this.collectableRewards[0].ClassPosition;
                    place = placeR2.ToString();
                    break;

                case TournamentType.Clan:
                    place = this.collectableRewards[0].GuildPosition.ToString();
                    break;
            }
            return place;
        }
        #endregion
        private void Reset()
        {
            _classRewards.Clear();
            _clanRewards.Clear();
            _globalRewards.Clear();
        }
        /// <summary>
        /// Unsubscribes the same handler the constructor added, so restarts after disposal no
        /// longer refetch rewards.
        /// </summary>
        public void Dispose()
        {
            Reset();
            _networkManager.Client.MasterService.TournamentService.OnTournamentRestarted -= RewardHandler;
        }
    }
}
