/*
 * Slides a popup in from one screen edge with a small overshoot and slides it back out on hide,
 * moving a bound position property one frame step at a time. DoMove offsets the position by half
 * the screen along the side's direction. Each Update, which the owner must call every frame, moves
 * it back past the origin, then eases it back at a quarter of the speed. DoHide moves it outward
 * to that offset, then clears the visible property and calls OnHideFinished once.
 */
using System;
using EZData;
using Ninject;
using UnityEngine;

public class PopupJumper
{
    public enum JumpSide
    {
        LEFT,
        RIGHT,
        TOP,
        BOTTOM
    }

    [Inject]
    public ShadowPopup ShadowPopup { get; set; }

    public Property<bool> VisibleProperty { get; set; }

    private JumpSide _side;
    private readonly bool _showShadow;
    private bool _hide;

    protected bool ShowShadow
    {
        get { return _showShadow; }
    }

    /// <summary>
    /// Half the screen size along the movement axis; for example, a 1920-pixel-wide screen with the
    /// left or right side gives 960.
    /// </summary>
    private int MAX_POS
    {
        get
        {
            switch (_side)
            {
                case JumpSide.LEFT:
                case JumpSide.RIGHT:
                    return Screen.width/2;
                case JumpSide.TOP:
                case JumpSide.BOTTOM:
                    return Screen.height/2;
            }
            return 0;
        }
    }

    /// <summary>
    /// Per-frame step from deltaTime: one full screen dimension per second, doubled above 1024
    /// width or 768 height. Crossing MAX_POS therefore takes about half a second, or a quarter on
    /// larger screens.
    /// </summary>
    private float SPEED
    {
        get
        {
            switch (_side)
            {
                case JumpSide.LEFT:
                case JumpSide.RIGHT:
                    if (Screen.width > 1024)
                    {
                        return Screen.width*UnityEngine.Time.deltaTime*2;
                    }
                    return Screen.width*UnityEngine.Time.deltaTime;
                case JumpSide.TOP:
                case JumpSide.BOTTOM:
                    if (Screen.height > 768)
                    {
                        return Screen.height*UnityEngine.Time.deltaTime*2;
                    }
                    return Screen.height*UnityEngine.Time.deltaTime;
            }
            return 0;
        }
    }

    /// <summary>
    /// Unit direction pointing from the resting spot toward the side the popup hides on; TOP gives
    /// up, since it negates down.
    /// </summary>
    private UnityEngine.Vector3 Vector
    {
        get
        {
            switch (_side)
            {
                case JumpSide.LEFT:
                    return -UnityEngine.Vector3.right;
                case JumpSide.RIGHT:
                    return UnityEngine.Vector3.right;
                case JumpSide.TOP:
                    return -UnityEngine.Vector3.down;
                case JumpSide.BOTTOM:
                    return UnityEngine.Vector3.down;
            }
            return UnityEngine.Vector3.zero;
        }
    } 

    public PopupJumper(JumpSide side = JumpSide.RIGHT)
    {
        _side = side;
        _showShadow = false;
    }

    public JumpSide Side
    {
        get { return _side;}
        set { _side = value; }

    }

    /// <summary>
    /// Signed distance along Vector: positive while the popup is still outside, zero at rest,
    /// negative after it overshoots.
    /// </summary>
    private float CheckPos
    {
        get
        {
            switch (_side)
            {
                case JumpSide.LEFT:
                    return -Position.x;
                case JumpSide.RIGHT:
                    return Position.x;
                case JumpSide.TOP:
                    return Position.y;
                case JumpSide.BOTTOM:
                    return -Position.y;
            }
            return 0;
        }
    }

    protected UnityEngine.Vector3 Position
    {
        get { return PositionProperty.GetValue();}
        set { PositionProperty.SetValue(value, false); }
    }
    public Property<UnityEngine.Vector3> PositionProperty
    {
        protected get;
        set;
    }

    public Property<string> AnimationProperty
    {
        protected get;
        set;
    } 

    private bool makeJump;
    /// <summary>
    /// Adds MAX_POS along Vector to the current position rather than setting it, so the popup is
    /// expected to start at its resting spot.
    /// </summary>
    public virtual void DoMove(string clip = "")
    {
        Position += Vector*MAX_POS;
        makeJump = true;
    }

    public float Delay { get; set; }
    public System.Action OnHideFinished;

    private bool simpleHide;

    /// <summary>
    /// Starts a hide only when the visible property exists and is true; with simpleHide the popup
    /// stays marked visible after it slides out.
    /// </summary>
    public virtual void DoHide(bool simpleHide = false, string clip = "")
    {
        this.simpleHide = simpleHide;
        if (VisibleProperty != null && VisibleProperty.GetValue())
        {
            _hide = true;
        }
    }

    public void Update()
    {
        if (!_hide)
        {
            if (CheckPos > 0 && makeJump)
            {
                Position -= Vector*SPEED;
                makeJump = true;
            }
            else if (CheckPos == 0 && makeJump)
            {
                // At exactly zero while still jumping, a half step pushes the popup past rest so
                // the overshoot branch runs.
                Position -= Vector*(SPEED/2);
            }
            else if (CheckPos < 0)
            {
                makeJump = false;
                Position += Vector*(SPEED/4);
            }
        }
        else
        {
            // Moves outward until it reaches MAX_POS; OnHideFinished is cleared after its call, so
            // it fires once per hide.
            if (CheckPos < MAX_POS)
            {
                Position += Vector*SPEED;
            }
            else
            {
                _hide = false;

                if (!simpleHide)
                {
                    VisibleProperty.SetValue(false, false);
                }

                if (OnHideFinished != null)
                {
                    OnHideFinished();
                    OnHideFinished = null;
                }
            }
        }
    }
}
