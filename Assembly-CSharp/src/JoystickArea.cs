/*
 * Turns pointer events on this UI element into press and drag calls on an NGUIJoystick thumb, and
 * sizes, places and shows the d-pad graphics according to the settings. Start picks the d-pad size
 * from the aspect ratio and records its anchored position. It then runs Init, which runs again
 * each time the thumb raises OnInitialized. In floating mode the touch area fills its parent, the
 * d-pad jumps to each press and returns to its start point on release. Otherwise the area copies
 * the d-pad's rectangle. The static singleton refers to the most recently awakened instance.
 */
using UnityClient;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using SimpleLogger;
using System.Collections.Generic;

public class JoystickArea : MonoBehaviour, IPointerDownHandler, IPointerUpHandler, IDragHandler
{
    public static JoystickArea singleton;
    public Transform dpad;
    public NGUIJoystick thumb;
    public Vector2 startPoint;

    private EventTrigger _eventTrigger;

    private bool floatDPad;

    private Dictionary<Image, float> images;
    private Dictionary<RawImage, float> textures;

    private void Awake()
    {
        singleton = this;
    }

    private void Start()
    {
        // Screens wider than 4:3 get the larger pad. For 1920x1080, 5760 > 4320 gives size 310 and
        // radius 132. For 1024x768, 3072 > 3072 is false, giving 240 and 97.
        SetDPadSize(Screen.width*3 > Screen.height*4);
        // Captured after resizing, so floating mode returns the pad to the resized position.
        startPoint = (dpad as RectTransform).anchoredPosition;
        Init();
        thumb.OnInitialized += Init;
    }

    private void SetDPadSize(bool enlarge)
    {
        RectTransform dpadTransform = dpad as RectTransform;

        if (enlarge)
        {
            dpadTransform.anchoredPosition = new Vector2(185, 185);
            dpadTransform.sizeDelta = new Vector2(310, 310);
            thumb.radius = 132;
        }
        else
        {
            dpadTransform.anchoredPosition = new Vector2(150, 150);
            dpadTransform.sizeDelta = new Vector2(240, 240);
            thumb.radius = 97;
        }
    }

    void Init()
    {
        var joystickEnabled = SettingsDataSerializer.Instance.SettingsData.JoystickType > 0;
        // A JoystickType of 0 disables the joystick, and floatDPad is then true as well; the
        // area's rectangle is only rearranged below when the joystick is enabled.
        floatDPad = !joystickEnabled || SettingsDataSerializer.Instance.SettingsData.JoystickFloat;

        SetJoystickVisibility(joystickEnabled);

        if (joystickEnabled)
        {
            var trans = (transform as RectTransform);
            if (floatDPad)
            {
                trans.anchorMin = Vector2.zero;
                trans.anchorMax = Vector2.one;
                trans.offsetMin = Vector2.zero;
                trans.offsetMax = Vector2.zero;
            }
            else
            {
                var dpadTransform = (dpad as RectTransform);
                trans.anchorMin = dpadTransform.anchorMin;
                trans.anchorMax = dpadTransform.anchorMax;
                trans.offsetMin = dpadTransform.offsetMin;
                trans.offsetMax = dpadTransform.offsetMax;
            }
        }

        Logger.Log<JoystickArea>("dpad init: visible: " + joystickEnabled);
    }

    public void SetJoystickVisibility(bool value)
    {
        // The caches are filled on the first call and kept; each entry stores an image's original
        // alpha so that hiding (alpha 0) can later be undone. Images added under dpad afterwards
        // are not included.
        if (images == null)
        {
            images = new Dictionary<Image, float>();
            var imgs = dpad.GetComponentsInChildren<Image>();
            foreach (var i in imgs)
            {
                images.Add(i, i.color.a);
            }
        }

        if (textures == null)
        {
            textures = new Dictionary<RawImage, float>();
            // Only the RawImage on dpad itself is cached, not any on its children.
            var tex = dpad.GetComponent<RawImage>();
            textures.Add(tex, tex.color.a);
        }

        // Graphics show only when both the settings and the argument allow it; passing true while
        // JoystickType is 0 still hides them.
        bool joystickEnabled = SettingsDataSerializer.Instance.SettingsData.JoystickType > 0;

        foreach (var image in images)
        {
            image.Key.color = new Color(image.Key.color.r, image.Key.color.g, image.Key.color.b, joystickEnabled && value ? image.Value : 0);
        }

        foreach (var tex in textures)
        {
            tex.Key.color = new Color(tex.Key.color.r, tex.Key.color.g, tex.Key.color.b, joystickEnabled && value ? tex.Value : 0);
        }
    }

    #region IPointerUpHandler implementation

    public void OnPointerDown(PointerEventData pointerData)
    {
        if (pointerData != null)
        {
            if (floatDPad)
            {
                // In floating mode the pad moves under the finger and the thumb is pressed at a
                // zero offset. In fixed mode the thumb gets the screen position instead.
                dpad.position = pointerData.position;
                thumb.OnPress(true, Vector3.zero);
            }
            else
            {
                thumb.OnPress(true, pointerData.position);
            }
        }
    }

    public void OnPointerUp(PointerEventData data)
    {
        // Release always reaches the thumb. Only the floating pad is moved back to the position
        // captured in Start.
        thumb.OnPress(false, Vector3.zero);
        if (floatDPad)
        {
            (dpad as RectTransform).anchoredPosition = startPoint;
        }
    }

    public void OnDrag(PointerEventData pointerData)
    {
        if (pointerData != null)
        {
            thumb.OnDrag(pointerData.position, pointerData.delta);
        }
    }

    #endregion

    public void Change(float x)
    {
        // Sets the d-pad's world x, keeps its y and puts z at 0.
        dpad.position = new Vector3(x, dpad.position.y, 0);
    }

    public void OnDestroy()
    {
        // Unsubscribes so the thumb no longer calls Init on this destroyed component.
        thumb.OnInitialized -= Init;
    }
}
