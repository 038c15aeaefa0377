/*
 * Keeps one lazily created set of custom analytics data, loaded from and saved to the server's
 * client storage under a single key. Configure must run before anything else: it keeps the network
 * manager, starts an asynchronous fetch of the stored blob (or begins with empty data when none
 * comes back) and subscribes to upgrade completion. Upgrade completion resets a battle counter and
 * saves. Data is null until the fetch replies, and Store does nothing while it is null.
 */
using System.Collections.Generic;
using QuaneRel;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Utils;
using UnityClient;
using UnityEngine;


public class CustomAnalyticsHandler
{
    /// <summary>
    /// Created on first access to Instance; the private constructor leaves this as the only
    /// instance.
    /// </summary>
    private static CustomAnalyticsHandler _instance;

    /// <summary>
    /// The same key is used to request and to store the blob, so both sides stay in step.
    /// </summary>
    private const string KEY = "CustomAnalytics";
    private INetworkManager _networkManager;

    /// <summary>
    /// Set by the first Configure call; later calls are ignored, so the network manager and event
    /// subscription are never replaced.
    /// </summary>
    private bool _configured;

    private readonly ProtobufSerializer<CustomAnalyticsData> _analyticsDataSerializer = new ProtobufSerializer<CustomAnalyticsData>();
    private CustomAnalyticsData _cachedData;

    private CustomAnalyticsHandler()
    {

    }

    public static CustomAnalyticsHandler Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = new CustomAnalyticsHandler();
            }

            return _instance;
        }
    }

    public void Configure(INetworkManager networkManager)
    {
        if (!_configured)
        {
            _networkManager = networkManager;
            if (_cachedData == null)
            {
                // The reply comes later through this callback, so _cachedData stays null until it
                // fires.
                _networkManager.Client.MasterService.ClientStorageService.RetrieveAll(new[] { KEY }).OnReceived += res =>
                {
                    if (res.HasResult && res.Result != null && res.Result.ContainsKey(KEY))
                    {
                        _cachedData = _analyticsDataSerializer.Deserialize(res.Result[KEY]);
                    }
                    else
                    {
                        // A missing key or failed result starts from empty data, so later Store
                        // calls still have something to send.
                        _cachedData = new CustomAnalyticsData();
                        Debug.LogError("CustomDataStorageService -> Retrieve, res.Result NULL");
                    }
                 };
            }

            _configured = true;
            _networkManager.Client.MasterService.OnUpgradeFinished += client_OnUpgradeFinished;
        }
        
    }

    private void client_OnUpgradeFinished(UserItem armorEntity)
    {
        // The counter is reset and the data persisted at once, rather than waiting for another
        // Store call.
        Data.BattlesSinceItemUpgradeOrHeroPurchase = 0;
        this.Store();
    }

    public CustomAnalyticsData Data
    {
        get
        {
            return _cachedData;
        }
    }

    public void Store()
    {
        if (_cachedData != null)
        {
            var dataToStore = new Dictionary<string, byte[]>()
            {
                {KEY, _analyticsDataSerializer.SerializeToBytes(_cachedData)}
            };


            // The whole blob is serialized and sent each time; the outcome is only logged.
            _networkManager.Client.MasterService.ClientStorageService.StoreAll(dataToStore).OnReceived += res =>
            {
                if (res.HasResult && res.Result)
                {
                    Debug.Log("CustomDataStorageService -> Store succeeded");
                }
                else
                {
                    Debug.LogError("CustomDataStorageService -> Store failed");
                }
            };
        }
    }
}
