/*
 * Drives a popup that lets the player finish an armor upgrade, either by paying gold for instant
 * delivery or, once delivery is done, by fitting the armor. Show fills the bound properties,
 * starts a gold-price refresh every ten seconds and a delivery countdown, queues the popup and
 * subscribes to the server's upgrade-finished event. Execute, or Do after a purchase, sends the
 * request. The event handler then runs the caller's completion action and closes the popup.
 * ClosePopup and Wait release the timers and the queue slot that Show acquired.
 */
using System;
using System.Collections.Generic;
using EZData;
using QuaneRel.Client.Purchases.Adapters;
using QuaneRel.Db.Model.Entities;
using QuaneRel.UI.Menu.Heroes;
using QuaneRel.Utils;
using Ninject;
using SimpleLogger;
using UniRx;
using UnityClient;
using UnityClient.Common;
using UnityClient.Purchases;
using UnityClient.Store;
using UnityClient.Store.Armors;
using UnityEngine;
using Assets.Scripts.Contexts.MenuContext.Popup;

public class FrictionlessArmorUpgradePopup : Context, IQueablePopup, ICommand, IVisible
{
    /// <summary>
    /// Supplies both the master service, used for requests and the upgrade-finished event, and the
    /// user's current gold balance.
    /// </summary>
    private readonly INetworkManager _networkManager;
    private readonly VirtualPurchaser _purchaser;
    /// <summary>
    /// Armor being handled; set by Show and read by every later step, so Show must run before
    /// Execute, Do or the timers fire.
    /// </summary>
    private Armor _proceedArmor;
    private Action _completeAction;
    private ArmorTimeHandler _timerHandler;
    /// <summary>
    /// Start as Disposable.Empty so Dispose can be called safely before Show or InitTimer has
    /// created a real subscription.
    /// </summary>
    private IDisposable _remainTimeDisposable = Disposable.Empty;
    private IDisposable _deliveryPriceDisposable = Disposable.Empty;
    private double _leftTime;
    /// <summary>
    /// Set only when this popup sent the finish request, so the completion action is not run for an
    /// upgrade finished elsewhere.
    /// </summary>
    private bool _finishManually;

    public FrictionlessArmorUpgradePopup(INetworkManager networkManager, VirtualPurchaser purchaser, ShadowPopup shadowPopup)
    {
        _networkManager = networkManager;
        _purchaser = purchaser;
        // Registers with the shadow popup as soon as the popup is built, before it is ever shown.
        shadowPopup.Register(this);
    }

    [Inject]
    public FrictionlessPurchasePopup FrictionlessPurchasePopup { get; set; }

    public void Show(Armor proceedArmor, Action completeAction = null, ArmorTimeHandler timerHandler = null)
    {
        _proceedArmor = proceedArmor;
        _completeAction = completeAction;
        _timerHandler = timerHandler;

        // The price is read once so the popup opens with a value, then polled every ten seconds
        // because the instant-delivery cost can change while the popup is open.
        Price = _proceedArmor.GetInstantDeliveryGoldCost();
        _deliveryPriceDisposable = Observable.Interval(TimeSpan.FromSeconds(10)).Subscribe(_ => { Price = _proceedArmor.GetInstantDeliveryGoldCost(); });

        ClassIcon = _proceedArmor.Owner.Character.PublicInfo.Class.Name.ToLower();
        // The key combines the class and armor title, for example class "Warrior" and title "Helm"
        // give "warrior_helm"; "avatars_specs" is passed as the pair's value.
        Icon = new KeyValuePair<string, string>(ClassIcon + "_" + _proceedArmor.Title.ToLower(), "avatars_specs");

        // The fit button is shown only when delivery is done: the armor is ready to fit but not
        // still waiting for its upgrade.
        FitVisible = !_proceedArmor.IsReadyForUpgrade && _proceedArmor.IsReadyForFit;
        if (!FitVisible)
        {
            // A shared timer handler, when given, updates RemainTime itself; otherwise this popup
            // runs its own one-second countdown.
            if (_timerHandler != null)
            {
                _timerHandler.AddProperty(RemainTimeProperty);
            }
            else
            {
                InitTimer(proceedArmor.RemainDeliveryTime);
            }
        }

        ShowPopup();

        // Subscribed after queueing; the handler unsubscribes itself, and Wait unsubscribes too,
        // so both exit paths detach it.
        _networkManager.Client.MasterService.OnUpgradeFinished += client_OnUpgradeFinished;

        Logger.Log("Armor = " + _proceedArmor.Entity.ItemInfoId + ", hero = " + _proceedArmor.Owner.Name);
    }

    private void InitTimer(TimeSpan remainDeliveryTime)
    {
        // Disposes any earlier countdown so two intervals never decrement _leftTime at the same
        // time.
        _remainTimeDisposable.Dispose();
        _leftTime = remainDeliveryTime.TotalSeconds;
        RemainTime = TimerUtils.CovertTimeSpanToString(TimeSpan.FromSeconds(_leftTime));

        _remainTimeDisposable = Observable.Interval(TimeSpan.FromSeconds(1)).Subscribe(_ =>
        {
            _leftTime -= 1;
            RemainTime = TimerUtils.CovertTimeSpanToString(TimeSpan.FromSeconds(_leftTime));
            // Stops once less than a second is left. For 3.5 seconds, the ticks give 2.5, 1.5 and
            // 0.5, so it stops on the third tick. It then reloads the armor and recomputes
            // FitVisible so the fit button can appear.
            if (_leftTime < 1)
            {
                _remainTimeDisposable.Dispose();
                _proceedArmor.Reload();
                FitVisible = !_proceedArmor.IsReadyForUpgrade && _proceedArmor.IsReadyForFit;
            }
        });
    }

    public void Execute()
    {
        if (!FitVisible)
        {
            // Gold equal to the cost counts as enough. With too little gold, the purchase popup is
            // shown and this popup is passed to it as the command.
            if (_proceedArmor.GetInstantDeliveryGoldCost() <= _networkManager.Client.User.DbEntity.Gold)
            {
                MakeQuickDelivery();
            }
            else
            {
                FrictionlessPurchasePopup.Show(Language.Get("ARMORY_QUICKDELIVERY"),
                 Language.Get("ARMORY_QUICKDELIVERY_DESC"), this, QuaneRel.InGame.Currency.Gold, _proceedArmor.GetInstantDeliveryGoldCost());
            }
            return;
        }

        MakeFit();
    }

    private void MakeQuickDelivery()
    {
        Logger.Log();
        _finishManually = true;
        _purchaser.Purchase(new ItemUpgradeAdapter(_proceedArmor.Entity, true));
    }

    private void MakeFit()
    {
        _finishManually = true;
        _networkManager.Client.MasterService.RequestFinishItemUpgrade(_proceedArmor.Entity);
        Logger.Log();
    }

    /// <summary>
    /// Detaches first so the handler runs at most once per Show. The flag is cleared before the
    /// action runs, so a later event without a new request will not call the action again.
    /// </summary>
    private void client_OnUpgradeFinished(UserItem armorEntity)
    {
        Logger.Log();
        _networkManager.Client.MasterService.OnUpgradeFinished -= client_OnUpgradeFinished;
        if (_finishManually && _completeAction != null)
        {
            _finishManually = false;
            _completeAction();
        }
        LocalNotificationManager.Instance.CancelDeliveryNotification();
        ClosePopup();
    }

    /// <summary>
    /// Does the same work as Execute but skips the gold check, so it assumes the currency is
    /// already available.
    /// </summary>
    public void Do()
    {
        if (!FitVisible)
        {
            MakeQuickDelivery();
        }
        else
        {
            MakeFit();
        }
    }

    /// <summary>
    /// Closes without finishing: it detaches the event and stops both intervals, and the completion
    /// action is never called.
    /// </summary>
    public void Wait()
    {
        _networkManager.Client.MasterService.OnUpgradeFinished -= client_OnUpgradeFinished;
        _remainTimeDisposable.Dispose();
        _deliveryPriceDisposable.Dispose();
        ClosePopup();
        Logger.Log();
    }


    private readonly Property<string> _privateRemainTimeProperty = new Property<string>();
    public Property<string> RemainTimeProperty
    {
        get { return _privateRemainTimeProperty; }
    }
    public string RemainTime
    {
        get { return RemainTimeProperty.GetValue(); }
        set { RemainTimeProperty.SetValue(value); }
    }


    private readonly Property<string> _privateClassIconProperty = new Property<string>();
    public Property<string> ClassIconProperty
    {
        get { return _privateClassIconProperty; }
    }
    public string ClassIcon
    {
        get { return ClassIconProperty.GetValue(); }
        set { ClassIconProperty.SetValue(value); }
    }


    private readonly Property<KeyValuePair<string, string>> _privateIconProperty = new Property<KeyValuePair<string, string>>();
    public Property<KeyValuePair<string, string>> IconProperty
    {
        get { return _privateIconProperty; }
    }
    public KeyValuePair<string, string> Icon
    {
        get { return IconProperty.GetValue(); }
        set { IconProperty.SetValue(value); }
    }


    private readonly Property<int> _privatePriceProperty = new Property<int>();
    public Property<int> PriceProperty
    {
        get { return _privatePriceProperty; }
    }
    public int Price
    {
        get { return PriceProperty.GetValue(); }
        set { PriceProperty.SetValue(value); }
    }


    private readonly Property<bool> _privateFitVisibleProperty = new Property<bool>();
    public Property<bool> FitVisibleProperty
    {
        get { return _privateFitVisibleProperty; }
    }
    public bool FitVisible
    {
        get { return FitVisibleProperty.GetValue(); }
        set { FitVisibleProperty.SetValue(value); }
    }

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    public Property<bool> VisibleProperty
    {
        get { return _privateVisibleProperty; }
    }
    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }

    [Inject]
    public PopupQueue PopupQueue { get; set; }

    public void ShowPopup()
    {
        // PlaySound is attached before queueing so it catches Visible turning true when the queue
        // shows this popup.
        VisibleProperty.OnChange += PlaySound;
        PopupQueue.AddToQueue(this);
    }    
    
    public void ClosePopup()
    {
        // Detaches RemainTimeProperty from the shared handler so the handler stops writing to a
        // closed popup. The handler reference is then cleared so a later Show starts clean.
        if (_timerHandler != null)
        {
            _timerHandler.RemoveProperty(RemainTimeProperty);
        }
        _timerHandler = null;
        _remainTimeDisposable.Dispose();
        _deliveryPriceDisposable.Dispose();
        PopupQueue.RemoveFromQueue(this);
    }

    /// <summary>
    /// Plays the hint sound only on a change to visible, then unsubscribes, so the sound plays once
    /// per ShowPopup.
    /// </summary>
    private void PlaySound()
    {
        if (Visible)
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.Hint);
            VisibleProperty.OnChange -= PlaySound;
        }
    }
}
