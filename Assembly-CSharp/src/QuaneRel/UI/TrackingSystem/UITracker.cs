/*
 * Positions and styles one screen marker for a tracker. Start picks the sprite and size for the
 * tracker's type and subscribes to its updates and type changes, then each update converts the
 * world position to screen space. Flag markers are pinned to the screen edge whenever their target
 * counts as visible, while hero markers are hidden then. Otherwise hero markers sit on a rectangle
 * inset from the screen edge, and live-hero arrows turn toward the target. Pixel values are
 * divided by CanvasHandler.ScaleFactor before they are applied.
 */
using UnityClient.GameMatch.TrackingSystem;
using UnityEngine;
using UnityEngine.UI;

namespace QuaneRel.UI.TrackingSystem
{
    public class UITracker : MonoBehaviour
    {
        private TrackerType _type;
        private Transform _cachedTr;
        private Image _sprite;

        /// <summary>
        /// This is compared with the squared length of the raw position, so any point more than 20
        /// units from zero (20² = 400) takes the first branch of tracker_OnUpdate.
        /// </summary>
        private const int DISTANCE_TO_SHOW = 400;
        /// <summary>
        /// Screen.width / 60 / ScaleFactor: at 1920 pixels wide and scale 1 this is 32, used both
        /// as the edge margin and as half the marker width.
        /// </summary>
        private float offset;

        // screenmid
        private Vector2 mid;

        public ITracker Tracker { get; set; }

        // Use this for initialization
        private void Start()
        {
            _cachedTr = transform;
            _sprite = GetComponent<Image>();

            // This must come after the two assignments above, because the handler writes to
            // _sprite and _cachedTr.
            trackabe_OnTypeChanged(Tracker.Type);

            Tracker.OnUpdate += tracker_OnUpdate;
            Tracker.Trackable.OnTrackerTypeChanged += trackabe_OnTypeChanged;

            // screenmid
            mid = new Vector2(Screen.width/2, Screen.height/2);

            offset = Screen.width/60f/CanvasHandler.ScaleFactor;
        }

        public SideMode Mode { private get; set; }
        /// <summary>
        /// Types outside the four cases keep their current sprite. The height keeps the sprite's
        /// aspect ratio: offset 32 and a 64×32 sprite rect give a 64×32 marker.
        /// </summary>
        private void trackabe_OnTypeChanged(TrackerType type)
        {
            _type = type;
            switch (type)
            {
                case TrackerType.HeroDead:
                    _sprite.sprite = SpriteSheetRepository.Instance.GetSpriteByName("track_dead_HUD", "UI/common/NonRetina");
                    break;
                case TrackerType.HeroAlive:

                    _sprite.sprite = SpriteSheetRepository.Instance.GetSpriteByName("track_arrow_HUD", "UI/common/NonRetina");
                    break;
                case TrackerType.EnemyFlag:
                    _sprite.sprite = SpriteSheetRepository.Instance.GetSpriteByName("track_moon_HUD", "UI/common/NonRetina");
                    break;
                case TrackerType.FriendlyFlag:
                    _sprite.sprite = SpriteSheetRepository.Instance.GetSpriteByName("track_sun_HUD", "UI/common/NonRetina");
                    break;
            }

            offset = Screen.width/60f/CanvasHandler.ScaleFactor;
            mid = new Vector2(Screen.width/2, Screen.height/2);

            // adjust size to fit sprites NonRetina
            _cachedTr.GetComponent<RectTransform>().sizeDelta = new Vector2(offset*2,
                _sprite.sprite.rect.height*offset*2/_sprite.sprite.rect.width);

			if (_type != TrackerType.HeroAlive) {
				_cachedTr.localEulerAngles = Vector3.zero;
			}
        }

        private void tracker_OnUpdate(Vector3 position, Camera mainCamera)
        {
            var heading = position;
            var distanceSqr = heading.sqrMagnitude;
            // get screen point
            var screenPoint = mainCamera.WorldToScreenPoint(position);
            var isOnScreenPlaneX = screenPoint.x > 0 && screenPoint.x < mainCamera.pixelWidth;
            var isOnScreenPlaneY = screenPoint.y > 0 && screenPoint.y < mainCamera.pixelHeight;

            // if is directly visible
            if ((isOnScreenPlaneX && isOnScreenPlaneY && screenPoint.z > 0) || distanceSqr > DISTANCE_TO_SHOW)
            {
                if (_type != TrackerType.HeroAlive && _type != TrackerType.HeroDead)
                {
                    // Coordinates become relative to the centre. With mid (960,540) and offset 32,
                    // the point (1800,200) becomes (840,-340); |x| is past mid.x/1.5 = 640 and y
                    // is negative, so x snaps to 928. Every other point keeps its x and has y
                    // snapped to the top edge, 508.
                    screenPoint = (Vector3) (-mid + new Vector2(screenPoint.x, screenPoint.y));
                    if (Mathf.Abs(screenPoint.x) > mid.x/1.5f && screenPoint.y < 0)
                    {
                        screenPoint.x = (mid.x - offset)*Mathf.Sign(screenPoint.x);
                    }
                    else
                    {
                        screenPoint.y = mid.y - offset;
                    }
                    screenPoint /= CanvasHandler.ScaleFactor;
                    _cachedTr.localPosition = screenPoint;
                }

                else // hide
                {
                    _sprite.CrossFadeAlpha(0, 0, false);
                }
            }
            else
            {
                // show again
                _sprite.CrossFadeAlpha(1, 0, false);

                // Behind the camera z is negative, so the point is negated and x becomes mid.x
                // minus the screen x, which mirrors it across the centre.
                var factor = Mathf.Sign(screenPoint.z);
                // mirror thecoords so it points to the circle
                screenPoint *= factor;
                screenPoint =
                    (Vector3) (-new Vector2(factor*mid.x, mid.y) + new Vector2(screenPoint.x, screenPoint.y));

                #region adjust position on screen so it doesn't get out of area

                // w and h scale the point along its ray from the centre onto the inset rectangle,
                // and the smaller one marks the edge reached first. A relative point (1600,300)
                // with mid (960,540) gives w = 928/1600 = 0.58 and h = 1, so it becomes (928,174)
                // with angle 90.
                float w = 1f, h = 1f;

                if (screenPoint.x > mid.x - offset)
                {
                    w = (mid.x - offset)/screenPoint.x;
                }
                else if (screenPoint.x < -mid.x + offset)
                {
                    w = (-mid.x + offset)/screenPoint.x;
                }

                if (screenPoint.y > mid.y - offset)
                {
                    h = (mid.y - offset)/screenPoint.y;
                }
                else if (screenPoint.y < -mid.y + offset)
                {
                    h = (-mid.y + offset)/screenPoint.y;
                }

                var angle = 0f; // angle if indicator is turned

                if (Mathf.Abs(w) < Mathf.Abs(h))
                {
                    screenPoint *= w;
                    angle = screenPoint.x > 0 ? 90 : -90;
                }
                else
                {
                    screenPoint *= h;
                    angle = screenPoint.y > 0 ? 0 : 180;
                }

                #endregion

                screenPoint /= CanvasHandler.ScaleFactor;
                _cachedTr.localPosition = screenPoint;


                // Rotating by 90 − angle maps the right, top, left and bottom edges to 0, 90, 180
                // and -90 degrees.
                if (_type == TrackerType.HeroAlive)
                {
                    // turn towards enemy
                    _cachedTr.localEulerAngles = new Vector3(0f, 0f, 90f - angle);
                }
            }
        }
    }
}
