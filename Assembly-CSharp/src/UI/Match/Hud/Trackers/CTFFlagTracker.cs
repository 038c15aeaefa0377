/*
 * Keeps HUD markers on one or two world flags each frame. It projects a flag's position into a
 * 1334-wide reference canvas. When the point is inside the border rectangle and in front of the
 * camera, the flag icon is shown if the flag is idle. Otherwise an edge pointer is clamped to the
 * rectangle and rotated toward it. Configure chooses the blue or red icon set as local by team and
 * enables Update. The HandleFlag methods switch each team's idle state, and Dispose hides every
 * marker and stops updates. Instance always refers to the most recently awoken tracker.
 */
using UnityEngine;
using UnityClient.GameMatch.FlagSystem;

namespace UI.Match.Hud.Trackers
{
	public class CTFFlagTracker : MonoBehaviour, ICTFFlagTracker
	{
		/// <summary>
		/// Each Awake destroys the previous Instance component and replaces it.
		/// </summary>
		public static CTFFlagTracker Instance { get; private set; }

		/// <summary>
		/// Set in the Unity inspector; Disable uses all four, so none may be left unassigned.
		/// </summary>
		public RectTransform BlueFlag;
		public RectTransform RedFlag;
		public RectTransform BluePointer;
		public RectTransform RedPointer;

		private Camera _camera;

		private int _localTeamID;
		private RectTransform _localFlag;
		private RectTransform _enemyFlag;
		private RectTransform _localPointer;
		private RectTransform _enemyPointer;

		private Flag _localAim;
		private Flag _enemyAim;

		/// <summary>
		/// True shows the flag icon while its flag is on screen; false shows nothing there,
		/// although edge pointers still appear.
		/// </summary>
		private bool _idleLocal;
		private bool _idleEnemy;


		/// <summary>
		/// Margins in reference-canvas units used to build _uiRect once in Awake; later changes do
		/// not resize it.
		/// </summary>
		public float leftBorder = 20;
		public float rightBorder = 20;
		public float topBorder = 110;
		public float bottomBorder = 135;

		private Rect _uiRect;

		/// <summary>
		/// Raises the projected point half a unit above the flag's position.
		/// </summary>
		private readonly Vector3 _posCorrection = Vector3.up * 0.5f;

		/// <summary>
		/// Quaternion.EulerAngles takes radians, so 1.57 and 3.14 are roughly 90 and 180 degrees
		/// about z.
		/// </summary>
		private readonly Quaternion _lookLeftRotation = Quaternion.EulerAngles(0, 0, 1.57f);
		private readonly Quaternion _lookRightRotation = Quaternion.EulerAngles(0, 0, -1.57f);
		private readonly Quaternion _lookTopRotation = Quaternion.EulerAngles(0, 0, 0);
		private readonly Quaternion _lookBottomRotation = Quaternion.EulerAngles(0, 0, 3.14f);


		private void Awake()
		{
			if (Instance != null)
				DestroyObject(Instance);
			Instance = this;

			// Example on a 1920x1080 screen: x 20, y 135, width 1334 - 20 - 20 = 1294, height
			// 750.375 - 135 - 110 = 505.375. The screen size is read only here.
			_uiRect = new Rect(
			    leftBorder,
			    bottomBorder,
			    1334 - leftBorder - rightBorder,
			    1334f * Screen.height / Screen.width - bottomBorder - topBorder
			);

			Disable();
		}



		/// <summary>
		/// Flag objects may be null; Update skips a null flag until SetLocalFlagObj or
		/// SetEnemyFlagObj supplies it. Both flags start idle.
		/// </summary>
		public void Configure(int localTeamID, Flag localFlag3D = null, Flag enemyFlag3D = null)
		{
			Disable();

			_camera = RPGCamera.singleton.GetComponent<Camera>();

			_localTeamID = localTeamID;

			if (localTeamID == 1)
			{
				_localFlag = BlueFlag;
				_localPointer = BluePointer;
				_enemyFlag = RedFlag;
				_enemyPointer = RedPointer;
			}
			else
			{
				_localFlag = RedFlag;
				_localPointer = RedPointer;
				_enemyFlag = BlueFlag;
				_enemyPointer = BluePointer;
			}

			_localAim = localFlag3D;
			_enemyAim = enemyFlag3D;

			_idleLocal = _idleEnemy = true;		

			enabled = true;
		}

		public void SetLocalFlagObj(Flag localFlag3D)
		{
			_localAim = localFlag3D;
		}

		public void SetEnemyFlagObj(Flag enemyFlag3D)
		{
			_enemyAim = enemyFlag3D;
		}

		/// <summary>
		/// Marks the given team's flag idle again, so its icon shows when on screen.
		/// </summary>
		public void HandleFlagDroppedDelivered(int teamID)
		{
			if (teamID == _localTeamID)
				_idleLocal = true;
			else
				_idleEnemy = true;

		}

		public void HandleFlagPickedUp(int teamID)
		{
			if (teamID == _localTeamID)
				_idleLocal = false;
			else
				_idleEnemy = false;
		}


		private void Update()
		{
			if (_localAim != null)
				UpdateTracker(_localAim.Position + _posCorrection, _idleLocal, ref _localFlag, ref _localPointer);

			if (_enemyAim != null)
				UpdateTracker(_enemyAim.Position + _posCorrection, _idleEnemy, ref _enemyFlag, ref _enemyPointer);
		}


		private void UpdateTracker(Vector3 aimPos, bool idle, ref RectTransform flag, ref RectTransform pointer)
		{
			// For a point behind the camera, x is negated: 0.7 becomes -0.7, which lands at canvas
			// x -933.8 and takes the left-edge branch.
			var viewportPoint = _camera.WorldToViewportPoint(aimPos);
			//бывает что из-за Screen.sizes получается близнецевая точка со стороны
			if (viewportPoint.z < 0)
				viewportPoint.x = -viewportPoint.x;

			// Uses the same scale as _uiRect: viewport (0.5, 0.5) on 1920x1080 becomes (667,
			// 375.19).
			Vector2 canvasPoint = new Vector2(viewportPoint.x * 1334, viewportPoint.y * 1334 * Screen.height / Screen.width);

			// On screen: the icon is shown only for an idle flag, and a carried flag shows neither
			// marker.
			if (_uiRect.Contains(canvasPoint) && viewportPoint.z > 0)
			{
				if (idle)
				{
					SetVisible(ref flag, ref pointer, true, false);
					flag.anchoredPosition = canvasPoint;
				}
				else
				{
					SetVisible(ref flag, ref pointer, false, false);
				}
			}
			else
			if (canvasPoint.x < _uiRect.xMin)
			{
				SetVisible(ref flag, ref pointer, false, true);
				pointer.localRotation = _lookLeftRotation;

				pointer.anchoredPosition = new Vector2(
					_uiRect.xMin,
					Mathf.Clamp(viewportPoint.z > 0 ? canvasPoint.y : 0, _uiRect.yMin, _uiRect.yMax)
				);
			}
			else
			if (canvasPoint.x > _uiRect.xMax)
			{
				SetVisible(ref flag, ref pointer, false, true);
				pointer.localRotation = _lookRightRotation;

				pointer.anchoredPosition = new Vector2(
					_uiRect.xMax,
					Mathf.Clamp(viewportPoint.z > 0 ? canvasPoint.y : 0, _uiRect.yMin, _uiRect.yMax)
				);
			}
			else
			if (canvasPoint.y < _uiRect.yMin || viewportPoint.z <= 0)
			{
				// Besides points below the rectangle, this catches any behind-camera point not
				// taken by the side branches.
				SetVisible(ref flag, ref pointer, false, true);
				pointer.localRotation = _lookBottomRotation;

				pointer.anchoredPosition = new Vector2(
					Mathf.Clamp(canvasPoint.x, _uiRect.xMin, _uiRect.xMax),
					_uiRect.yMin
				);
			}
			else if(canvasPoint.y > _uiRect.yMax)
			{
				SetVisible(ref flag, ref pointer, false, true);
				pointer.localRotation = _lookTopRotation;

				pointer.anchoredPosition = new Vector2(
					Mathf.Clamp(canvasPoint.x, _uiRect.xMin, _uiRect.xMax),
					_uiRect.yMax
				);
			}
		}

		/// <summary>
		/// SetActive is called only when the state actually changes.
		/// </summary>
		private void SetVisible(ref RectTransform flag, ref RectTransform pointer, bool flagVisible, bool pointerVisible)
		{
			if (flag.gameObject.activeSelf != flagVisible)
				flag.gameObject.SetActive(flagVisible);

			if (pointer.gameObject.activeSelf != pointerVisible)
				pointer.gameObject.SetActive(pointerVisible);
		}


		private void Disable()
		{
			// Turning the component off stops Update until Configure turns it on again.
			enabled = false;			
			BlueFlag.gameObject.SetActive(false);
			RedFlag.gameObject.SetActive(false);
			BluePointer.gameObject.SetActive(false);
			RedPointer.gameObject.SetActive(false);
		}
		/// <summary>
		/// Dispose the tracking.
		/// </summary>
		public void Dispose()
		{
			Disable();
		}
	}
}
