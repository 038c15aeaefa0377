/*
 * Polls the network client every three seconds, turns its round-trip time into a displayed ping
 * and picks a matching colour; both are exposed as bindable properties. Start begins polling and
 * Stop disposes the subscription.
 */
using EZData;
using UnityEngine;
using UnityClient;
using System;

using UniRx;

using QuaneRel.Client;
using UnityClient.Heroes;

public class ConnectionStatusContext
{
    private readonly INetworkManager _networkManager;
    private readonly string GREEN = "32FF00FF";
    private readonly string RED = "FF1A00FF";
    private readonly string YELLOW = "D6FF00FF";
    /// <summary>
    /// Starts as an empty disposable, so Stop before Start has nothing to end.
    /// </summary>
    private IDisposable _disposable = Disposable.Empty;

    public ConnectionStatusContext(INetworkManager networkManager)
    {
        _networkManager = networkManager;
    }

    public Property<float> PingProperty
    {
        get { return _privatePingProperty; }
    }
    private readonly Property<float> _privatePingProperty = new Property<float>();

    public float Ping
    {
        get
        {
            return PingProperty.GetValue();
        }
        set
        {
            PingProperty.SetValue(value, false);
        }
    }

    public Property<Color> ColorProperty
    {
        get { return _privateColorProperty; }
    }
    private readonly Property<Color> _privateColorProperty = new Property<Color>();

    public Color Color
    {
        get
        {
            return ColorProperty.GetValue();
        }
        set
        {
            ColorProperty.SetValue(value, false);
        }
    }

    public void Start()
    {
        // Observable.Interval first emits after one period, so Ping and Color keep their defaults
        // for the first three seconds.
        _disposable =
            Observable.Interval(TimeSpan.FromSeconds(3))
                .Subscribe(
                    _ =>
                    {
                        CheckConnection();
                    });
    }

    public void Stop()
    {
        _disposable.Dispose();
    }

    private void CheckConnection()
    {
        // Half the round-trip time is used and rounded to a whole number; a disconnected or
        // uninitialized client gets 999, which the checks below show as red. For example, a round
        // trip of 130 gives 65, which is yellow.
        Ping = Mathf.RoundToInt(_networkManager.Client.State != ClientState.Disconnected && _networkManager.Client.State != ClientState.Uninitialized ? (_networkManager.Client.RoundTripTime * 0.5f) : 999) ;
        
        if (Ping <= 60)
        {
            Color = ColorUtils.HexToColor(GREEN); // Green = good
        }
        else if(Ping > 60 && Ping <= 100)
        {
            Color = ColorUtils.HexToColor(YELLOW); // Yellow = mid
        }
        else if(Ping > 100 || Ping < 0)
        {
            Color = ColorUtils.HexToColor(RED); // Red = bad or no connection
        }
    }
}
