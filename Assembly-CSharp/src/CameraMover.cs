/*
 * Pans a secondary camera over a map by mouse drag or a one-finger drag, and swaps culling masks
 * between it and the main camera. Start caches the camera's viewport in screen pixels, and a drag
 * counts only if it begins inside that rectangle. Each frame's screen delta becomes a viewport
 * delta, scaled by dragSpeed onto x and z, and GetNewPos drops the move on an axis when it would
 * leave the x or z borders. Start must run before Update or ShowCamerasByWindowName, since they
 * rely on Instance and the cached fields.
 */
using UnityEngine;
using System;

public class CameraMover : MonoBehaviour
{
	public static CameraMover Instance;
	public LayerMask mapMask;
	public LayerMask mainMask;
	public LayerMask nothingMask;

	public float xBorderMin;
	public float xBorderMax;
	public float zBorderMin;
	public float zBorderMax;
	public float dragSpeed;

	public Vector3 dragOrigin;
	public bool correctTouchMouse  = false;
	public bool correctTouch = false;

	private Rect borders;

	Camera cacheCamera;
	Transform cacheTr;

	private Rect cameraViewport;

	private void Start ()
	{
		Instance = this;
		cacheCamera = GetComponent<Camera> ();
		cacheTr = transform;
		cameraViewport = cacheCamera.rect;
		// The viewport rect is normalized from 0 to 1, so x 0.5 on a 1920-pixel-wide screen puts
		// the left edge at pixel 960.
		borders.x = Screen.width * cameraViewport.x;
		borders.y = Screen.height * cameraViewport.y;
		borders.height = Screen.height * cameraViewport.height;
		borders.width = Screen.width * cameraViewport.width;
		Camera.main.cullingMask = Instance.mainMask;
		GetComponent<Camera> ().cullingMask = Instance.nothingMask;
	}

	private void Update ()
	{
		if (Input.GetMouseButtonDown (0)) {
			dragOrigin = Input.mousePosition;
			correctTouchMouse = TouchIsInCorrectArea (dragOrigin);
		}

		if (!Input.GetMouseButton (0)) {
			dragOrigin = Vector3.zero;
		} else {
			if (correctTouchMouse) {
				// The mouse delta is measured from where the press began, not from the last frame,
				// so the camera keeps moving while the pointer is held away from that origin.
				Vector3 eachFrameDelta = cacheCamera.ScreenToViewportPoint (Input.mousePosition - dragOrigin);
				cacheTr.position = GetNewPos (eachFrameDelta);
			}
		}

		if (Input.touchCount == 1) {
			Touch touch = Input.touches [0];

			if (touch.phase == TouchPhase.Began) {
				correctTouch = TouchIsInCorrectArea ((Vector3)touch.position);
			}

			if (touch.phase == TouchPhase.Moved) {
				if (correctTouch) {
					Vector3 eachFrameDelta = cacheCamera.ScreenToViewportPoint ((Vector3)touch.deltaPosition);
					cacheTr.position = GetNewPos (eachFrameDelta);
				}
			}
		}
	}

	private bool TouchIsInCorrectArea (Vector3 touch)
	{
		bool correct = true;
		if (touch.x < borders.x || touch.x > borders.x + borders.width) {
			correct = false;
		} else if (touch.y < borders.y || touch.y > borders.y + borders.height) {
			correct = false;
		}

		return correct;
	}

	private Vector3 GetNewPos (Vector3 delta)
	{
		Vector3 newDelta = new Vector3 (delta.x * dragSpeed, 0, delta.y * dragSpeed);
		Vector3 newPos = GetComponent<Camera>().transform.position + newDelta;

		// An out-of-range z keeps the current z but still allows the x move, and the x check below
		// works the same way.
		if (zBorderMin > newPos.z || newPos.z > zBorderMax) {
			newPos = new Vector3 (newPos.x, GetComponent<Camera>().transform.position.y, GetComponent<Camera>().transform.position.z);
		}
		if (xBorderMin > newPos.x || newPos.x > xBorderMax) {
			Vector3 current = GetComponent<Camera>().transform.position;
			newPos = new Vector3 (current.x, GetComponent<Camera>().transform.position.y,newPos.z);
		}

		return newPos;
	}

	public void ShowCamerasByWindowName(string windowName){
		if (windowName.EndsWith ("Panel - Match Selector")) {
			Camera.main.cullingMask = Instance.nothingMask;
			GetComponent<Camera>().cullingMask = Instance.mapMask;
		} else {
			Camera.main.cullingMask = Instance.mainMask;
			GetComponent<Camera>().cullingMask = Instance.nothingMask;
		}
	}
}
