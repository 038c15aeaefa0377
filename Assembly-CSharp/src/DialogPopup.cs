/*
 * Shows a queued dialog with one or two buttons, plus a title and description held in bound
 * properties. Callers first pick the delegates and button layout with Init, then call a Show
 * overload to set the texts and put the dialog at the front of the PopupQueue. A button click runs
 * its delegate and takes the dialog off the queue only if the delegate returns true or none was
 * set. Setting Visible drives the Animator's "in" and "out" flags through a single frame timer
 * that each change replaces.
 */
using System;
using Assets.Scripts.Contexts.MenuContext.Popup;
using EZData;
using Ninject;
using UniRx;
using UnityEngine;
using UnityClient;

// DialogPopup
public class DialogPopup : Context, IQueablePopup, IDisposable, IVisible
{
    /// <summary>
    /// Button handler; returning false keeps the dialog open.
    /// </summary>
    public delegate bool ClickDelegate();

    /// <summary>
    /// Stored in FirstOptionButtonColor as its int value in declaration order: BLUE 0, GREEN 1, RED
    /// 2.
    /// </summary>
    public enum ButtonColor
    {
        BLUE, // Default
        GREEN,
        RED
    }

    #region Colors

    /// <summary>
    /// Unity rich-text opening color tags for building descriptions; close each one with ENDCLR.
    /// </summary>
    public static string YELLOW = "<color=#f7ce00>";
    public static string RED = "<color=#ff0000>";
    public static string GREEN = "<color=#00ff00>";
    public static string WHITE = "<color=#ffffff>";
    public static string BLUE = "<color=#0ff1ce>";
    public static string SKYBLUE = "<color=#00a0e0>";
    public static string GOLD = "<color=#c0b000>";
    public static string GREY = "<color=#a0a0a0>";
    public static string ENDCLR = "</color>";

    #endregion Colors

    #region Private Fields

    private ClickDelegate _firstOption;
    private ClickDelegate _secondOption;
    private IDisposable _animDisposable = Disposable.Empty;

    /// <summary>
    /// Set by the full Show overload; when true, ClosePopup runs the first option even with two
    /// buttons.
    /// </summary>
    private bool _useFirstOnClose;

    #endregion Private Fields


    #region Public Properties

    public Property<bool> VisibleProperty
    {
        get { return this._privateVisibleProperty; }
    }
    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
    /// <summary>
    /// Each change first disposes the pending timer, so a show cancels a pending hide's clearing of
    /// VisibleProperty, and the reverse.
    /// </summary>
    public bool Visible
    {
        get { return this.VisibleProperty.GetValue(); }
        set
        {
            _animDisposable.Dispose();
            if (value)
            {
                this.VisibleProperty.SetValue(true);
                // If "out" is still set, a hide is in progress and "in" is cleared after 10
                // frames; otherwise after 2. E.g. showing again 5 frames into a hide gives 10.
                int frames = this.Animator.GetBool("out") ? 10 : 2;
                this.StartAnimTimer(frames, () =>
                {
                    this.Animator.SetBool("in", false);
                });
                this.Animator.SetBool("out", false);
                this.Animator.SetBool("in", true);
            }
            else
            {
                // VisibleProperty stays true until the 10-frame timer fires, so the out animation
                // can play first.
                this.Animator.SetBool("in", false);
                this.Animator.SetBool("out", true);
                this.StartAnimTimer(10, () =>
                {
                    this.Animator.SetBool("out", false);
                    this.VisibleProperty.SetValue(false);
                });
            }
        }
    }

    public Property<string> FirstOptionTextProperty { get { return this._firstOptionTextProperty; } }
    private readonly Property<string> _firstOptionTextProperty = new Property<string>();
    public string FirstOptionText { get { return FirstOptionTextProperty.GetValue(); } set { FirstOptionTextProperty.SetValue(value); } }

    public Property<string> SecondOptionTextProperty { get { return _privateSecondOptionTextProperty; } }
    private readonly Property<string> _privateSecondOptionTextProperty = new Property<string>();
    public string SecondOptionText { get { return SecondOptionTextProperty.GetValue(); } set { SecondOptionTextProperty.SetValue(value); } }

    public Property<string> DescriptionProperty { get { return _descriptionProperty; } }
    private readonly Property<string> _descriptionProperty = new Property<string>();
    public string Description { get { return DescriptionProperty.GetValue(); } set { DescriptionProperty.SetValue(value); } }

    public Property<string> TitleProperty { get { return this._privateTitleProperty; } }
    private readonly Property<string> _privateTitleProperty = new Property<string>();
    public string Title { get { return TitleProperty.GetValue(); } set { TitleProperty.SetValue(value); } }

    public Property<int> FirstOptionButtonColorProperty { get { return _firstOptionButtonColorProperty; } }
    private readonly Property<int> _firstOptionButtonColorProperty = new Property<int>();
    public int FirstOptionButtonColor { get { return FirstOptionButtonColorProperty.GetValue(); } set { FirstOptionButtonColorProperty.SetValue(value); } }

    public Property<bool> SingleButtonVisibleProperty
    {
        get { return this._privateSingleButtonVisibleProperty; }
    }
    private readonly Property<bool> _privateSingleButtonVisibleProperty = new Property<bool>();
    public bool SingleButtonVisible
    {
        get { return this.SingleButtonVisibleProperty.GetValue(); }
        set { this.SingleButtonVisibleProperty.SetValue(value); }
    }

    public Property<Animator> AnimatorProperty
    {
        get { return this._privateAnimatorProperty; }
    }
    private readonly Property<Animator> _privateAnimatorProperty = new Property<Animator>();
    public Animator Animator
    {
        get { return this.AnimatorProperty.GetValue(); }
        set { this.AnimatorProperty.SetValue(value); }
    }

    #endregion Public Properties

    #region Public Methods

    /// <summary>
    /// Overwrites _animDisposable with a new frame timer without disposing the old one; the Visible
    /// setter disposes it beforehand.
    /// </summary>
    private void StartAnimTimer(int frames, Action callback)
    {
        _animDisposable = Observable.TimerFrame(frames, FrameCountType.Update)
            .Subscribe(_ =>
                {
                    if (callback != null)
                    {
                        callback();
                    }
                });
    }

    /// <summary>
    /// One-button layout: clears the second delegate; the first button defaults to BLUE.
    /// </summary>
    public void Init(ClickDelegate firstOption = null, ButtonColor firstOptionButtonColor = ButtonColor.BLUE)
    {
        _firstOption = firstOption;
        FirstOptionButtonColor = (int)firstOptionButtonColor;
        _secondOption = null;
        SingleButtonVisible = true;
    }

    /// <summary>
    /// Two-button layout; the first button defaults to GREEN.
    /// </summary>
    public void Init(ClickDelegate firstOption, ClickDelegate secondOption, ButtonColor firstOptionButtonColor = ButtonColor.GREEN)
    {
        _firstOption = firstOption;
        _secondOption = secondOption;
        FirstOptionButtonColor = (int)firstOptionButtonColor;
        SingleButtonVisible = false;
    }

    /// <summary>
    /// Clears Title and puts text in Description. Given button texts are shown as passed; missing
    /// ones become the localized OK (single button) or YES, and NO. _useFirstOnClose keeps its
    /// previous value.
    /// </summary>
    [Obsolete("Use another Show method instead")]
    public void Show(string text, bool singleButton, string firstOptionText = null, string secondOptionText = null)
    {
        Title = string.Empty;
        Description = text;
        SingleButtonVisible = singleButton;
        FirstOptionText = firstOptionText ?? (singleButton ? Language.Get("DIALOG_OK", "localization") : Language.Get("DIALOG_YES", "localization"));
        SecondOptionText = secondOptionText ?? Language.Get("DIALOG_NO", "localization");

        ShowPopup();
    }

    /// <summary>
    /// A non-empty key is looked up in the "localization" table, or shown as-is when useKeysAsText.
    /// A null or empty key falls back to OK/YES and NO; e.g. singleButton with no key shows
    /// DIALOG_OK localized.
    /// </summary>
    public void Show(string title, string description, bool singleButton, string firstOptionLocKey = null, string secondOptionLocKey = null, bool useKeysAsText = false, bool useFirstOnClose = false)
    {
        Title = title;
        Description = description;
        SingleButtonVisible = singleButton;
        _useFirstOnClose = useFirstOnClose;
        FirstOptionText = !string.IsNullOrEmpty(firstOptionLocKey) ? (useKeysAsText ? firstOptionLocKey : Language.Get(firstOptionLocKey, "localization")) : (singleButton ? Language.Get("DIALOG_OK", "localization") : Language.Get("DIALOG_YES", "localization"));
        SecondOptionText = !string.IsNullOrEmpty(secondOptionLocKey) ? (useKeysAsText ? secondOptionLocKey : Language.Get(secondOptionLocKey, "localization")) : Language.Get("DIALOG_NO", "localization");

        ShowPopup();
    }

    /// <summary>
    /// Keeps the buttons chosen by the last Init.
    /// </summary>
    public void Show(string title, string description)
    {
        // Going through the full overload also resets _useFirstOnClose to false and the button
        // texts to their defaults.
        Show(title, description, SingleButtonVisible);
    }

    /// <summary>
    /// Empty title; keeps the button layout from the last Init and, like the overload above, resets
    /// _useFirstOnClose and the button texts.
    /// </summary>
    public void Show(string text)
    {
        Show(string.Empty, text, SingleButtonVisible);
    }

    /// <summary>
    /// With no delegate set, the result counts as true and the dialog closes.
    /// </summary>
    public void FirstOptionClick()
    {
        var mayClosePopup = true;
        if (_firstOption != null)
        {
            mayClosePopup = _firstOption();
        }

        if (mayClosePopup)
        {
            PopupQueue.RemoveFromQueue(this);
        }
    }

    /// <summary>
    /// Same rule as FirstOptionClick, using the second delegate.
    /// </summary>
    public void SecondOptionClick()
    {
        var mayClosePopup = true;
        if (_secondOption != null)
        {
            mayClosePopup = _secondOption();
        }
        
        if (mayClosePopup)
        {
            PopupQueue.RemoveFromQueue(this);
        }
    }

    #endregion Public Methods

    #region Queable

    [Inject]
    public PopupQueue PopupQueue { get; set; }

    /// <summary>
    /// Always goes to the front of the queue, ahead of popups already waiting.
    /// </summary>
    public void ShowPopup()
    {
        PopupQueue.AddFirst(this);
    }

    /// <summary>
    /// Closing without a click counts as a click: first option for a single button or when
    /// _useFirstOnClose is set, otherwise second. The delegate can still keep the dialog open by
    /// returning false.
    /// </summary>
    public void ClosePopup()
    {
        if (SingleButtonVisible || _useFirstOnClose)
        {
            FirstOptionClick();
        }
        else
        {
            SecondOptionClick();
        }
    }


    #endregion

    /// <summary>
    /// Cancels any pending animation timer.
    /// </summary>
    public void Dispose()
    {
        _animDisposable.Dispose();
    }
}
