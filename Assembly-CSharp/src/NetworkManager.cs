using System;
using System.Globalization;
using System.Linq;
using QuaneRel;
using QuaneRel.Client;
using QuaneRel.Operations.Master;
using UniRx;
using UnityClient;
using UnityEngine;

/// <summary>
/// Loaded from the "InitilizableObjects/NetworkManager" prefab; owns the game client, pumps it each
/// frame while EnableUpdate is on, and survives scene loads.
/// </summary>
public class NetworkManager : MonoBehaviour, INetworkManager
{
    private static NetworkManager _instance;

    /// <summary>
    /// Day of the daily bonus still to collect; 0 or less when none is pending.
    /// </summary>
    public static int BonusDayNumber { get; set; }

    /// <summary>
    /// Set when the server announces that a new daily bonus cycle has started.
    /// </summary>
    public static bool NewDailyBonusCycle { get; set; }

    /// <summary>
    /// Master server address as "host:port", set on the prefab.
    /// </summary>
    public string MasterHost;

    public ServerType Server;

    private QuaneRelClient _client;
    private ConnectionArguments _arguments;
    private bool _clientUsed;
    private bool _checkInternetConnection;
    private readonly ReactiveProperty<bool> _isInternetConnected = new ReactiveProperty<bool>(true);

    public static INetworkManager Instance
    {
        get { return _instance; }
    }

    public event Action<bool> OnGamePause;

    public string Host
    {
        get { return MasterHost; }
        set { MasterHost = value; }
    }

    public ServerType ServerType
    {
        get { return Server; }
    }

    public QuaneRelClient Client
    {
        get { return _client; }
    }

    public bool EnableUpdate { get; set; }

    public bool EnableCheckInternetConnection
    {
        set { _checkInternetConnection = value; }
    }

    public ReactiveProperty<bool> IsInternetConnected
    {
        get { return _isInternetConnected; }
    }

    private void Awake()
    {
        _instance = this;
        DontDestroyOnLoad(gameObject);
        // The services the kernel builds before the first connection subscribe to this client.
        _client = NewClient();
    }

    private void Update()
    {
        if (_checkInternetConnection)
        {
            _isInternetConnected.Value = Application.internetReachability != NetworkReachability.NotReachable;
        }

        if (EnableUpdate && _client != null)
        {
            _client.Update();
        }
    }

    private void OnApplicationPause(bool pause)
    {
        if (OnGamePause != null)
        {
            OnGamePause(pause);
        }
    }

    public void LegacyConnect(string authKey)
    {
        CreateClient().ConnectWithLegacyAuthenticate(authKey);
    }

    public void ConnectWithExistingUser(byte[] token)
    {
        CreateClient().ConnectWithAuthenticate(token);
    }

    /// <summary>
    /// Registers a new user and keeps its token, so the next start authenticates with it.
    /// </summary>
    public void ConnectWithNewUser()
    {
        var client = CreateClient();
        client.ConnectWithRegister(RegionInfo.CurrentRegion.TwoLetterISORegionName,
            SystemInfo.deviceName + ", " + SystemInfo.deviceModel).OnReceived += r =>
        {
            if (r.Result != null)
            {
                PlayerPrefs.SetString("authToken", Convert.ToBase64String(r.Result.Token));
                PlayerPrefs.Save();
            }
        };
    }

    public bool Reconnect()
    {
        return _client != null && _client.Connect();
    }

    public void LeaveLobby(Action handler)
    {
        _client.MasterService.LobbyService.LeaveLobby().OnReceived += r => handler();
    }

    /// <summary>
    /// A client serves one first connection: the first connect uses the client made in Awake,
    /// each later one gets a new client and the old is closed.
    /// </summary>
    private QuaneRelClient CreateClient()
    {
        if (_clientUsed)
        {
            CloseClient();
            _client = NewClient();
        }
        _clientUsed = true;
        _arguments.ConfigurationPairs = FuseboxxManager.Instance.GetConfigurationPairs().ToArray();
        // No push token until the device has registered for notifications.
        _arguments.DeviceToken = EntitiesRepository.Instance.DeviceToken ?? string.Empty;
        return _client;
    }

    private QuaneRelClient NewClient()
    {
        _arguments = new ConnectionArguments { Host = MasterHost, ClientType = GetClientType() };
        var client = new QuaneRelClient(_arguments, false);
        client.MasterService.OnDailyBonusNotify += n => BonusDayNumber = n.Day;
        client.MasterService.OnDailyBonusCycleStarted += () => NewDailyBonusCycle = true;
        return client;
    }

    private static ClientType GetClientType()
    {
        switch (Application.platform)
        {
            case RuntimePlatform.IPhonePlayer:
                return ClientType.iOS;
            case RuntimePlatform.Android:
                return ClientType.Android;
            default:
                return ClientType.PC;
        }
    }

    private void CloseClient()
    {
        if (_client != null)
        {
            _client.Dispose();
            _client = null;
        }
    }

    private void OnDestroy()
    {
        CloseClient();
    }

    public void Destroy()
    {
        Destroy(gameObject);
    }
}
