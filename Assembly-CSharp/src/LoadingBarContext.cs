/*
 * Drives a data-bound loading bar. SetLoading shows or hides it through the Visible property and
 * the "in"/"out" animator triggers, and sets the Info text. While the bar is shown, a timer hides
 * it on its own after LOADING_MAX_DURATION seconds. Animator must be assigned before SetLoading is
 * called.
 */
using System;
using UniRx;
using UnityEngine;
using Context = EZData.Context;

public class LoadingBarContext : Context
{
    /// <summary>
    /// Starts as an empty disposable so the first SetLoading call can dispose it without a null
    /// check.
    /// </summary>
    private IDisposable _timer = Disposable.Empty;

    private const float LOADING_MAX_DURATION = 30f;

    public void SetLoading(bool value, string info = null)
    {
        Debug.LogError("LoadingBarContext -> SetLoading " + value);
        // Cancels any pending auto-hide, so only the timer from the latest call can fire. Calling
        // SetLoading(true) twice restarts the 30 second count.
        _timer.Dispose();

        Visible = value;
        if (value)
        {
            Animator.SetTrigger("in");

            // A null or empty info falls back to the localized loading text.
            Info = !string.IsNullOrEmpty(info) ? info : Language.Get("LOADING_INFO_LOADING");

            // After 30 seconds the bar is hidden and plays "out", unless a later SetLoading call
            // has disposed this subscription first.
            _timer = Observable.Timer(TimeSpan.FromSeconds(LOADING_MAX_DURATION)).Subscribe(_ =>
            {
                Visible = false;
                Animator.SetTrigger("out");
            });
        }
        else
        {
            Animator.SetTrigger("out");
        }

  
    }

    #region Visible

    private readonly EZData.Property<bool> _privateVisibleProperty = new EZData.Property<bool>();

    public EZData.Property<bool> VisibleProperty
    {
        get { return this._privateVisibleProperty; }
    }

    public bool Visible
    {
        get { return VisibleProperty.GetValue(); }
        set { VisibleProperty.SetValue(value); }
    }

    #endregion

    #region Info

    private readonly EZData.Property<string> _privateInfoProperty = new EZData.Property<string>();

    public EZData.Property<string> InfoProperty
    {
        get { return this._privateInfoProperty; }
    }

    public string Info
    {
        get { return InfoProperty.GetValue(); }
        set { InfoProperty.SetValue(value); }
    }

    #endregion

    #region Animator

    private readonly EZData.Property<Animator> _privateAnimatorProperty = new EZData.Property<Animator>();

    public EZData.Property<Animator> AnimatorProperty
    {
        get { return this._privateAnimatorProperty; }
    }

    public Animator Animator
    {
        get { return AnimatorProperty.GetValue(); }
        set { AnimatorProperty.SetValue(value); }
    }

    #endregion
}
