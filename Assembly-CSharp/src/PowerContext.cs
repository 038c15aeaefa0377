/*
 * Exposes a power value and its progress for UI binding. SetPower copies both from any IPower.
 * When the master service reports a finished upgrade, power is recomputed from the current hero's
 * character XP. The subscription is made in the constructor and removed in Dispose.
 */
using System;
using EZData;
using UnityClient;
using UnityClient.Entities.UserInfo;

public class PowerContext : EZData.Context, IDisposable
{
    private readonly INetworkManager _networkManager;

    readonly Property<int> _privateValueProperty = new Property<int>();
    readonly Property<float> _privateProgressProperty = new Property<float>();

    public PowerContext(INetworkManager networkManager)
    {
        _networkManager = networkManager;
        _networkManager.Client.MasterService.OnUpgradeFinished += client_OnUpgradeFinished;
    }

    private void client_OnUpgradeFinished(QuaneRel.Db.Model.Entities.UserItem userItem)
    {
        // Looks the character up in the user's data by the current hero's character id, rather
        // than reading XP from the hero object.
        var character = _networkManager.Client.User.TryGetCharacterByUniqueId(EntitiesRepository.Instance.CurrentHero.Character.Id);
        // Power here is built from XP alone.
        SetPower(new Power(character.PublicInfo.XP));
    }

    public void SetPower(IPower power)
    {
        Value = power.Value;
        Progress = power.Progress;
    }

    public Property<int> ValueProperty
    {
        get { return _privateValueProperty; }
    }

    public int Value
    {
        get { return ValueProperty.GetValue(); }
        set { ValueProperty.SetValue(value); }
    }

    public Property<float> ProgressProperty
    {
        get { return _privateProgressProperty; }
    }

    public float Progress
    {
        get { return ProgressProperty.GetValue(); }
        set { ProgressProperty.SetValue(value); }
    }

    public void Dispose()
    {
        _networkManager.Client.MasterService.OnUpgradeFinished -= client_OnUpgradeFinished;
    }
}
