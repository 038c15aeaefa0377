/*
 * Caches user and guild display data by id and merges concurrent lookups. An entry younger than 20
 * seconds is returned at once; otherwise the callback joins the entry's listener list, and only
 * the first listener of a round sends a server request, guarded by a 4-second timer. A valid reply
 * refreshes the entry and calls every waiting listener; a timeout or invalid reply just clears the
 * list so the next call starts a new round. IsUpdateNeeded and SetUpdatedForNow track a separate
 * 60-second interval for callers.
 */
using System;
using System.Collections.Generic;
using QuaneRel;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Shared;
using UniRx;
using UnityClient;
using UnityClient.Unsorted;
using UnityEngine;

public class ChatNamesHolder : IDestoyable
{
    /// <summary>
    /// Seconds between whole refreshes, as tested by IsUpdateNeeded.
    /// </summary>
    private const float UPDATE_INTERVAL = 60f;
    /// <summary>
    /// Seconds a cached user or guild entry counts as fresh.
    /// </summary>
    private const float ITEM_UPDATE_INTERVAL = 20f;
    private readonly INetworkManager _networkManager;
    /// <summary>
    /// Time.time of the last SetUpdatedForNow; zero at start, so IsUpdateNeeded first returns true
    /// after 60 seconds of play.
    /// </summary>
    private float _lastUpdated;
    private IDisposable _userQueryDisposable;
    private IDisposable _guildQueryDisposable;

    private readonly Dictionary<int, UserInfo> _users = new Dictionary<int, UserInfo>();
    private readonly Dictionary<int, GuildInfo> _guilds = new Dictionary<int, GuildInfo>();

    public ChatNamesHolder(INetworkManager networkManager)
    {
        _networkManager = networkManager;
    }

    public bool IsUpdateNeeded()
    {
        return Time.time - _lastUpdated > UPDATE_INTERVAL;
    }

    public void SetUpdatedForNow()
    {
        _lastUpdated = Time.time;
    }

    public void GetUser(int userID, UserResult onResponse)
    {
        // UserInfo is a struct, so res is a copy; only its Listeners list is shared by reference
        // with the stored entry, which is why the reply handler writes the whole entry back.
        var has = _users.TryGetValue(userID, out var res);
        // A missing entry has LastUpdated 0 and counts as stale. Example: an entry updated at
        // t=100 is served directly at t=115 but fetched again at t=121.
        if (has && (Time.time - res.LastUpdated) < ITEM_UPDATE_INTERVAL)
        {
            SimpleLogger.Logger.Log("GetUser: return now: <" + res.Nickname + ">");
            if (onResponse != null)
            {
                onResponse(res);
            }
            return;
        }

        if (res.Listeners == null)
        {
            res.Listeners = new List<UserResult>();
        }
        // An empty list means no request is in flight. Example: A calls at t=5 and sends the
        // request; B calls at t=6, sees one listener and only waits; a reply at t=7 calls both.
        var go_require_data = res.Listeners.Count == 0;
        // A null callback is accepted here and skipped when listeners are invoked.
        res.Listeners.Add(onResponse);
        if (!has)
        {
            _users.Add(userID, res);
        }
        SimpleLogger.Logger.Log("GetUser: in cache: " + has + ", requested: " + go_require_data);
        if (go_require_data)
        {
            // Each user query keeps its own timeout; the field tracks the latest one for Destroy.
            var timer = new SingleAssignmentDisposable();
            _userQueryDisposable = timer;
            timer.Disposable = Observable.Timer(TimeSpan.FromSeconds(4)).Subscribe(_ =>
            {
                // Disposing marks the round as timed out so the reply handler drops a late answer;
                // clearing lets the next GetUser send again.
                timer.Dispose();
                res.Listeners.Clear();
            });
            _networkManager.Client.MasterService.GetUser(userID)
                .OnReceived += data =>
                {
                    // A disposed timer means the request timed out or was cancelled, so a late reply
                    // is ignored.
                    if (timer.IsDisposed)
                    {
                        return;
                    }
                    timer.Dispose();
                    if (data.HasResult)
                    {
                        var u = data.Result;
                        if (u.IsValid)
                        {
                            SimpleLogger.Logger.Log("ReceivedUser: <" + data.Result.Nickname + ">");
                            res.Nickname = data.Result.Nickname;
                            res.Country = data.Result.Country;
                            res.AvatarFBID = data.Result.Avatar;
                            res.FacebookId = data.Result.FacebookId;
                            res.LastUpdated = Time.time;
                            _users[userID] = res;
                            SimpleLogger.Logger.Log(data.Result.Nickname + ": callbacks on received...");
                            foreach (var action in res.Listeners)
                            {
                                action?.Invoke(res);
                            }
                        }
                    }
                    // Runs for empty or invalid replies too, so those listeners are dropped
                    // uncalled and the entry stays stale.
                    res.Listeners.Clear();
                };
        }
    }

    /// <summary>
    /// Same scheme as GetUser, for guild name and badge data.
    /// </summary>
    public void GetGuild(int guildID, GuildResult onResponse)
    {
        var has = _guilds.TryGetValue(guildID, out var res);
        if (has && (Time.time - res.LastUpdated) < ITEM_UPDATE_INTERVAL)
        {
            SimpleLogger.Logger.Log("GetGuild: return now: <" + res.Name + ">");
            if (onResponse != null)
            {
                onResponse(res);
            }
            return;
        }

        if (res.Listeners == null)
        {
            res.Listeners = new List<GuildResult>();
        }
        var go_require_data = res.Listeners.Count == 0;
        res.Listeners.Add(onResponse);
        if (!has)
        {
            _guilds.Add(guildID, res);
        }
        SimpleLogger.Logger.Log("GetGuild: in cache: " + has + ", requested: " + go_require_data);
        if (go_require_data)
        {
            // Each guild query keeps its own timeout; the field tracks the latest one for Destroy.
            var timer = new SingleAssignmentDisposable();
            _guildQueryDisposable = timer;
            timer.Disposable = Observable.Timer(TimeSpan.FromSeconds(4)).Subscribe(_ =>
            {
                timer.Dispose();
                res.Listeners.Clear();
            });
            _networkManager.Client.MasterService.GuildService.RetrieveGuildInfo(guildID)
                .OnReceived += data =>
                {
                    // Ignores replies that arrive after the timeout or after being cancelled.
                    if (timer.IsDisposed)
                    {
                        return;
                    }
                    timer.Dispose();
                    if (data.HasResult)
                    {
                        var u = data.Result;
                        if (u.IsValid)
                        {
                            SimpleLogger.Logger.Log("ReceivedGuild: <" + data.Result.Name + ">");
                            res.Name = data.Result.Name;
                            res.BadgePresetId = data.Result.GuildBadgePresetInfoId;
                            res.BadgeCustomData = data.Result.BadgeCustomData;
                            res.LastUpdated = Time.time;
                            _guilds[guildID] = res;
                            SimpleLogger.Logger.Log(data.Result.Name + ": callbacks on received...");
                            foreach (var action in res.Listeners)
                            {
                                action?.Invoke(res);
                            }
                        }
                    }
                    res.Listeners.Clear();
                };
        }
    }

    public void Destroy()
    {
        // Replies still pending for the rounds of these timers are then ignored.
        _userQueryDisposable?.Dispose();
        _userQueryDisposable = null;
        _guildQueryDisposable?.Dispose();
        _guildQueryDisposable = null;
    }

    public delegate void UserResult(UserInfo res);

    public delegate void GuildResult(GuildInfo res);

    /// <summary>
    /// Cached guild data; LastUpdated is in Time.time seconds and Listeners holds callbacks waiting
    /// on the current round.
    /// </summary>
    public struct GuildInfo
    {
        public string Name;
        public int? BadgePresetId;
        public string BadgeCustomData;
        public float LastUpdated;
        public List<GuildResult> Listeners;
    }

    /// <summary>
    /// Cached user data, under the same LastUpdated and Listeners rules as GuildInfo.
    /// </summary>
    public struct UserInfo
    {
        public string Nickname;
        public string Country;
        public string AvatarFBID;
        public float LastUpdated;
        public long? FacebookId;
        public List<UserResult> Listeners;
    }
}
