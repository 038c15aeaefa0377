/*
 * Moves the button's rect by offset while the pointer is pressed and moves it back on release, so
 * the button looks pushed.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class FlatUIButtonOffset : MonoBehaviour, IPointerDownHandler, IPointerUpHandler {

    /// <summary>
    /// The default (2, -2, 0) moves the button right and down by two units.
    /// </summary>
    public Vector3 offset = new Vector3(2, -2, 0);
    private Transform _target;

    private void Awake() {
        _target = GetComponent<RectTransform>();
    }

    public void OnPointerDown(PointerEventData eventData) {
        _target.localPosition += offset;
    }

    public void OnPointerUp(PointerEventData eventData) {
        _target.localPosition -= offset;
    }
}
