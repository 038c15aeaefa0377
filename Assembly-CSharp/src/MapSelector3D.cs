/*
 * Eases this object toward one child of MatchViewHolder chosen by index. It also keeps the child
 * camera "IdelHeroCamera" at the same field of view as Camera.main. DoLookAt sets Looker to the
 * child whose name is the index and logs the LevelsNames entry at that index; Awake calls it for
 * index 0. Movement runs only while InUse is set, but the field-of-view sync runs every frame.
 */
using SimpleLogger;
using UnityEngine;

public class MapSelector3D : MonoBehaviour {
    private Camera _heroCamera;
    private MatchSelectorContext _matchSelector;
    public bool InUse;
    public Transform MatchViewHolder;

    public static MapSelector3D Instance
    {
        get; 
        set;
    }

    public MatchSelectorContext MatchSelector {
        set { _matchSelector = value; }
    }

    private Transform Looker;

    /// <summary>
    /// Indexed by the same number as the holder's child names, so DoLookAt needs a number below
    /// this array's length.
    /// </summary>
    public string[] LevelsNames = new string[] { "Asia", "Castle" };
    private Vector2 _beginPosition;
    private int _number;

    void Awake() {
        Instance = this;
        InUse = false;
        _number = 0;

        // Runs before the camera lookup, so MatchViewHolder must already be assigned in the
        // inspector.
        DoLookAt(_number);

        _heroCamera = transform.FindChild("IdelHeroCamera").GetComponent<Camera>();
    }

    private enum Swype {
        Left,
        Right,
        None
    }

    private Swype calcSwype(Vector2 beginPosition, Vector2 endPosition) {
        if (beginPosition.y > Screen.height * 0.1f && beginPosition.y < Screen.height * 0.9f) {
            if (endPosition.x - beginPosition.x > GlobalVariables.SwypeDistance) {
                return Swype.Right;
            } else if (beginPosition.x - endPosition.x > GlobalVariables.SwypeDistance) {
                return Swype.Left;
            }
        }
        return Swype.None;
    }

    private int Number {
        get { return _number; }
        set {
            _number = value;

            // With 2 children, 2 becomes 0 and -1 becomes 1.
            if (_number >= MatchViewHolder.childCount) {
                _number = 0;
            }

            if (_number < 0) {
                _number = MatchViewHolder.childCount - 1;
            }
        }
    }

    public void DoLookAt(int number) {
        // FindChild gives null when no child has that name, and a null Looker stops movement in
        // Update.
        var match = MatchViewHolder.FindChild(number.ToString());
        Looker = match;
        Logger.Log("selected level by name " + LevelsNames[number]);
    }

    void Update() {
        if (InUse) {
            if (MatchViewHolder != null && Looker != null) {
                // Euler angles are lerped component by component, so a change from 350 to 10
                // degrees travels the long way through 180.
                transform.eulerAngles = Vector3.Lerp(transform.eulerAngles, Looker.eulerAngles, Time.deltaTime * 2.0f);
                transform.position = Vector3.Lerp(transform.position, Looker.position, Time.deltaTime * 2.0f);
            }
        }

        // Runs even while InUse is false, so the child camera always matches the main camera's
        // zoom.
        if (Camera.main.fieldOfView != _heroCamera.fieldOfView)
        {
            _heroCamera.fieldOfView = Camera.main.fieldOfView;
        }
    }

    private void MakeSwype(Swype swype) {
        // Left moves to the next index and Right to the previous one, wrapping through Number.
        if (swype == Swype.Left) {
            Number += 1;
            DoLookAt(Number);
        }
        else if (swype == Swype.Right) {
            Number -= 1;
            DoLookAt(Number);
        }
    }
}
