/*
 * Shows a queued popup where the user either signs in or cancels, and reports the choice through
 * OnClose. SignIn and Cancel set the result and call ClosePopup, which plays the "out" animation.
 * After 300 ms it takes the popup off the queue, resets the flag and raises OnClose with the
 * result. ShowPopup resets the result to false before queueing.
 */
using System;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using QuaneRel.Client;
using Ninject;
using UniRx;
using UnityClient;
using UnityEngine;
using Assets.Scripts.Contexts.MenuContext;

// FBLoginPopup
public class FBLoginPopup : Context, IVisible, IQueablePopup, IDisposable
{


    #region Private Fields

    /// <summary>
    /// True only if SignIn ran since the last ShowPopup.
    /// </summary>
    private bool _result = false;
    private IDisposable _closeTimerDisposable = Disposable.Empty;

    #endregion



    #region Action/ Event
    public event Action<bool> OnClose;
    #endregion



    #region Constructors
    /// <summary>
    /// shadowPopup may be null, in which case the popup is not registered with it.
    /// </summary>
    public FBLoginPopup(ShadowPopup shadowPopup)
    {
        if (shadowPopup != null)
        {
            shadowPopup.Register(this);
        }

        VisibleProperty.OnChange += visibleProperty_OnChange;
    }
    #endregion


    #region Listeners & Propagators

    private void visibleProperty_OnChange()
    {
        if (Visible == true)
        {
            AudioManager.Instance.PlayUISound(MenuSound.UI.LeagueCategoriesPopUp, SoundPriority.High, false, false);
        }
    }
    #endregion



    #region Public Methods

    public void SignIn()
    {
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("Facebook_Consequences", "facebook_signin");
        _result = true;
        this.ClosePopup();
    }

    public void Cancel()
    {
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("Facebook_Consequences", "cancel");
        _result = false;
        this.ClosePopup();
    }

    #endregion Public Methods



    #region Queable

    [Inject]
    public PopupQueue PopupQueue { get; set; }

    public void ShowPopup()
    {
        _result = false;
        PopupQueue.AddToQueue(this);
    }

    /// <summary>
    /// Registers a dismiss event even after SignIn or Cancel have logged their own. The 300 ms wait
    /// is time-based (Observable.Timer), not frame-based.
    /// </summary>
    public void ClosePopup()
    {
        FuseboxxManager.Instance.EventHadnler.RegisterUIEvent("Facebook_Consequences", "dismiss");
        Animator.SetBool("out", true);
        _closeTimerDisposable = Observable.Timer(TimeSpan.FromMilliseconds(300)).Subscribe(_ =>
         {
             PopupQueue.RemoveFromQueue(this);
             Animator.SetBool("out", false);
             _closeTimerDisposable.Dispose();
             if (OnClose != null)
             {
                 OnClose(_result);
             }
         });
    }

    #endregion

    /// <summary>
    /// Unhooks the visibility handler and cancels a pending close, so OnClose does not fire after
    /// Dispose.
    /// </summary>
    public void Dispose()
    {
        VisibleProperty.OnChange -= visibleProperty_OnChange;
        _closeTimerDisposable.Dispose();
    }

    #region ContextMethods

    #region IVisible

    public Property<bool> VisibleProperty
    {
        get
        {
            return this._privateVisibleProperty;
        }
    }
    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    /// <summary>
    /// The setter mirrors the value into the Animator's "in" flag, so Animator must be bound before
    /// Visible is set.
    /// </summary>
    public bool Visible
    {
        get
        {
            return this.VisibleProperty.GetValue();
        }
        set
        {
            this.VisibleProperty.SetValue(value);
            this.Animator.SetBool("in", value);
        }
    }

    public Property<Animator> AnimatorProperty { get { return _privateAnimatorProperty; } }
    readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
    public Animator Animator
    {
        get { return this.AnimatorProperty.GetValue(); }
        set { this.AnimatorProperty.SetValue(value); }
    }

    #endregion IVisible

    #endregion ContextMethods
}
