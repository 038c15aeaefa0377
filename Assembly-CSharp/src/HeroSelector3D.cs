/*
 * Eases the object it sits on toward a "Looker" transform each frame, blending yaw, pitch and
 * position, while Looker itself is aimed at one child of IdleHeroHolder. Assigning HeroSelector
 * subscribes OnSelectHero to the grid's selection event. OnSelectHero turns Looker toward the
 * child named by the hero's class Id minus one and stores that index in Number. Update does
 * nothing unless InUse is set. It reads touch swipes only while the grid is visible and a
 * FooterHeaderMover slow-move flag is raised, and each swipe steps Number with wrap-around before
 * passing it to DoLookAt.
 */
using UnityClient.Heroes;
using UnityEngine;
using QuaneRel.UI.Menu.Heroes;

public class HeroSelector3D : MonoBehaviour {
    private HeroesGridContext _heroSelector;
    public bool InUse;
    public Transform IdleHeroHolder;

    public static HeroSelector3D Instance {
        get;
        set;
    }
    public Transform Looker;
    private Vector2 _beginPosition;
    private int _number;
    private IdleHero _lastUnlockedHero;

    public HeroesGridContext HeroSelector
    {
        set
        {
            _heroSelector = value;
            // Each assignment adds OnSelectHero to the new context's event, so taps in the grid
            // drive the camera; Update also reads this field to check grid visibility.
            _heroSelector.OnHeroSelected += OnSelectHero;
        }
    }

    void Awake() {
        Instance = this;
        InUse = false;
    }

    private enum Swype { 
        Left,
        Right,
        None
    }

    private Swype calcSwype(Vector2 beginPosition, Vector2 endPosition) {
        // Only touches that start inside the middle 80% of the screen height count: on a
        // 1000-pixel-high screen, a start y of 50 or 950 gives None whatever the horizontal
        // travel. The horizontal distance must be strictly greater than SwypeDistance, and a
        // rightward drag gives Right.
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
        // Wraps by snapping rather than modulo: with 5 children, 5 and 7 both become 0, and -1 and
        // -3 both become 4. With no children, 0 stays 0.
        set {
            _number = value;

            if (_number >= IdleHeroHolder.childCount) {
                _number = 0;
            }

            if (_number < 0) {
                _number = IdleHeroHolder.childCount - 1;
            }
        }
    }

    private void Start()
    {

    }

    /// <summary>
    /// Re-aims at the last unlocked hero that was selected and returns its Index, or returns -1 if
    /// no unlocked hero has been selected yet.
    /// </summary>
    public int FocusOnLastUnlockedHero() {            
        if (_lastUnlockedHero != null) {
            OnSelectHero(_lastUnlockedHero);
            return _lastUnlockedHero.Index;
        }
        return -1;
    }

    public void OnSelectHero(IdleHero hero)
    {
        // Only unlocked heroes are remembered for FocusOnLastUnlockedHero, but every hero, locked
        // or not, is still focused below.
        if (hero.Unlocked)
        {
            _lastUnlockedHero = hero;
        }

        // Holder children are named by class Id minus one, so class Id 3 targets child "2". Number
        // gets the same value so later swipes step from this hero.
        var holder = IdleHeroHolder.FindChild((hero.Character.PublicInfo.Class.Id - 1).ToString());
        Looker.LookAt(holder);
        // Keeps the yaw from LookAt but fixes pitch at 10 degrees and roll at 0.
        Looker.eulerAngles = new Vector3(10f, Looker.eulerAngles.y, 0);
        Number = hero.Character.PublicInfo.Class.Id - 1;
    }

    public void DoLookAt(int heroNumber) {
    }

    void Update()
    {
        if (InUse)
        {
            if (IdleHeroHolder != null && Looker != null)
            {
                // Each frame covers deltaTime*2 of the remaining gap, about 3.3% at 60 fps, so
                // motion slows near the target. LerpAngle takes the shorter way around 360
                // degrees.
                var y = Mathf.LerpAngle(transform.eulerAngles.y, Looker.eulerAngles.y, Time.deltaTime * 2.0f);
                var x = Mathf.LerpAngle(transform.eulerAngles.x, Looker.eulerAngles.x, Time.deltaTime * 2.0f);
                transform.eulerAngles = new Vector3(x, y, 0);

                transform.position = Vector3.Lerp(transform.position, Looker.position, Time.deltaTime * 2.0f);
            }

            if (_heroSelector != null && _heroSelector.Visible)
            {
                if (FooterHeaderMover.MoveFooterSlowly || FooterHeaderMover.MoveHeaderSlowly)
                {
                    // Only the first touch is tracked.
                    var touchCount = Input.touchCount;
                    if (touchCount == 0) {
                        return;
                    }

                    var touch = Input.GetTouch(0);

                    if (touch.phase == TouchPhase.Began)
                    {
                        _beginPosition = touch.position;
                    }
                    else if (touch.phase == TouchPhase.Ended)
                    {
                        var swype = calcSwype(_beginPosition, touch.position);
                        MakeSwype(swype);

                        // Moves the start point to the end position, so an Ended phase without a
                        // new Began is measured from here.
                        _beginPosition = touch.position;
                    }
                }
            }
        }
    }

    private void MakeSwype(Swype swype)
    {
        // A leftward drag (Left) moves to the next index and a rightward drag moves to the
        // previous one.
        if (swype == Swype.Left)
        {
            Number += 1;
            DoLookAt(Number);
        }
        else if (swype == Swype.Right)
        {
            Number -= 1;
            DoLookAt(Number);
        }
    }
}
