/*
 * Drives a sliding description panel for a buff or debuff through EZData bindable properties. Init
 * chooses which of the two bound transforms to move and records its starting X. It also sets the
 * direction of the hide offset: +150 for a buff, -150 for a debuff. Show makes the panel visible,
 * slides the transform toward the starting X each frame and schedules Hide two seconds later. Hide
 * slides it to the offset X and clears Visible once it lands there. Both slides share _moveDelta
 * and _moveDisposable, so starting one cancels the other; Init must run first, or the first update
 * finds no transform and hides the panel.
 */
using System;
using EZData;
using UniRx;
using UnityEngine;

public class BuffDescriptionHudContext : Context
{
    private const float HIDE_POSITION_CHANGE = 150f;

    private float _positionChange;

    private Transform _transform;

    private float _initialXPosition;

    public BuffDescriptionHudContext()
    {
    }

    public static BuffDescriptionHudContext Create()
    {
        return new BuffDescriptionHudContext();
    }

    public void Init(bool buff, string description)
    {
        Buff = buff;
        Description = description;
        // Hidden X is the starting X plus this offset, so a buff slides right and a debuff slides
        // left by 150 units.
        _positionChange = !buff ? -HIDE_POSITION_CHANGE : HIDE_POSITION_CHANGE;
        // Both transforms must already be bound, because the chosen one's localPosition is read
        // here and becomes the target Show returns to.
        _initialXPosition = !buff ? DebuffTransform.localPosition.x : BuffTransform.localPosition.x;
        _transform = !buff ? DebuffTransform : BuffTransform;
    }
    private const float SHOW_TIME = 2.0f;

    private IDisposable _disposable = Disposable.Empty;

    private IDisposable _moveDisposable = Disposable.Empty;

    private float _moveDelta;

    public void Show()
    {
        Visible = true;
        _moveDelta = 0.0f;
        // Any slide still running from a previous Show or Hide is stopped before the new one
        // starts, and the easing clock restarts at zero.
        _moveDisposable.Dispose();
        _moveDisposable =
            Observable.EveryUpdate()
                .Where(_ => IsTransformValid).Subscribe(_ => { ShiftToXPosition(_initialXPosition); });
        // After SHOW_TIME seconds the panel starts hiding and the timer subscription disposes
        // itself.
        _disposable =
            Observable.Timer(TimeSpan.FromSeconds(SHOW_TIME)).Subscribe(p =>
            {
                Hide();
                _disposable.Dispose();
            });
    }

    public void Hide()
    {
        _moveDelta = 0.0f;
        _moveDisposable.Dispose();
        _moveDisposable =
            Observable.EveryUpdate()
                .Where(_ => IsTransformValid)
                .Subscribe(_ =>
                {
                    ShiftToXPosition(_initialXPosition + _positionChange);

                    // Visible turns false on the frame the slide lands exactly at the hidden X.
                    if ((_initialXPosition + _positionChange).Equals(_transform.localPosition.x))
                    {
                        Visible = false;
                    }
                });
    }

    /// <summary>
    /// The getter has side effects: with no transform it stops the slide and hides the panel, so a
    /// lost transform ends the animation instead of throwing every frame.
    /// </summary>
    private bool IsTransformValid
    {
        get
        {
            if (_transform != null)
            {
                return true;
            }

            _moveDisposable.Dispose();
            Visible = false;

            return false;
        }
    }

    /// <summary>
    /// Eases toward xValue from the transform's current X, not from where the slide began.
    /// _moveDelta is capped at LERP_TIME, and t = sin(delta/LERP_TIME * π/2); at delta 0.5 s, t is
    /// about 0.707, so the frame covers about 71% of the remaining distance. At delta ≥ 1 s, t is
    /// 1.
    /// </summary>
    private void ShiftToXPosition(float xValue)
    {
        _moveDelta += Time.deltaTime;
        if (LERP_TIME < _moveDelta)
        {
            _moveDelta = LERP_TIME;
        }

        _tempPos = _transform.localPosition;
        var moveDelta1 = _moveDelta / LERP_TIME;
        moveDelta1 = Mathf.Sin(moveDelta1 * Mathf.PI * 0.5f);
        _tempPos.x = Mathf.Lerp(_transform.localPosition.x, xValue, moveDelta1);
        _transform.localPosition = _tempPos;
        // The per-frame subscription ends only when X compares exactly equal to the target; until
        // then it keeps reapplying the lerp each frame.
        if (_transform.localPosition.x.Equals(xValue))
        {
            _moveDisposable.Dispose();
        }
    }

    /// <summary>
    /// Duration of the easing curve in seconds; _moveDelta is capped at this value.
    /// </summary>
    private const float LERP_TIME = 1.0f;

    /// <summary>
    /// Scratch vector so only x changes while y and z keep their current values.
    /// </summary>
    private Vector3 _tempPos;

    private readonly Property<string> _privateDescriptionProperty = new Property<string>();

    public Property<string> DescriptionProperty
    {
        get
        {
            return _privateDescriptionProperty;
        }
    }

    public string Description
    {
        get
        {
            return DescriptionProperty.GetValue();
        }
        set
        {
            DescriptionProperty.SetValue(value, force: false);
        }
    }

    private readonly Property<bool> _privateVisibleProperty = new Property<bool>();

    public Property<bool> VisibleProperty
    {
        get
        {
            return _privateVisibleProperty;
        }
    }

    public bool Visible
    {
        get
        {
            return VisibleProperty.GetValue();
        }
        set
        {
            VisibleProperty.SetValue(value, force: false);
        }
    }

    /// <summary>
    /// The buff and debuff transforms are bound from outside and read once in Init.
    /// </summary>
    private readonly Property<Transform> _privateBuffTransformProperty = new Property<Transform>();

    public Property<Transform> BuffTransformProperty
    {
        get
        {
            return _privateBuffTransformProperty;
        }
    }

    public Transform BuffTransform
    {
        get
        {
            return BuffTransformProperty.GetValue();
        }
        set
        {
            BuffTransformProperty.SetValue(value, force: false);
        }
    }

    private readonly Property<bool> _privateBuffProperty = new Property<bool>();

    public Property<bool> BuffProperty
    {
        get
        {
            return _privateBuffProperty;
        }
    }

    public bool Buff
    {
        get
        {
            return BuffProperty.GetValue();
        }
        set
        {
            BuffProperty.SetValue(value, force: false);
        }
    }

    private readonly Property<Transform> _privateDebuffTransformProperty = new Property<Transform>();

    public Property<Transform> DebuffTransformProperty
    {
        get
        {
            return _privateDebuffTransformProperty;
        }
    }

    public Transform DebuffTransform
    {
        get
        {
            return DebuffTransformProperty.GetValue();
        }
        set
        {
            DebuffTransformProperty.SetValue(value, force: false);
        }
    }
}
