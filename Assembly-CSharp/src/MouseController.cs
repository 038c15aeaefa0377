/*
 * Moves the pointer transform over the horizontal plane to follow the mouse, keeping the pointer's
 * own height. On a left press it jumps under the cursor and raises OnMouseButtonDown. While the
 * button is held it eases toward the cursor each frame, and on release it stops and raises
 * OnMouseButtonUp.
 */
using System;
using UnityEngine;

public class MouseController : MonoBehaviour {

	public Transform pointer;
	private Camera mainCamera;
	public event Action OnMouseButtonDown;
	public event Action OnMouseButtonUp;
	private bool calcPointerPos;

	private void Start(){
		mainCamera = Camera.main;
		// Empty handlers let Update invoke both events without null checks.
		OnMouseButtonDown += () => {};
		OnMouseButtonUp += () => {};
	}

	private void Update(){
		if (Input.GetMouseButtonDown(0)){
			Vector3 tempWorldPoint = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			calcPointerPos = true;
			Vector3 tempPoint = new Vector3(tempWorldPoint.x, pointer.position.y, tempWorldPoint.z);
			pointer.position = tempPoint;
			OnMouseButtonDown();
		}
		
		if (Input.GetMouseButtonUp(0)){
			calcPointerPos = false;
			OnMouseButtonUp();
		}
		
		if (calcPointerPos){
			Vector3 tempWorldPoint = mainCamera.ScreenToWorldPoint(Input.mousePosition);
			Vector3 tempPoint = new Vector3(tempWorldPoint.x, pointer.position.y, tempWorldPoint.z);
			// Each frame covers a fraction Time.deltaTime*2 of the remaining gap, so the pointer
			// trails the cursor.
			pointer.position = Vector3.Lerp(pointer.position, tempPoint, Time.deltaTime*2);

		}
	}
}
