/*
 * Hide moves the object to world position 10000 units up, and Show restores the local position
 * captured in Start. Both methods return immediately while ignoreCallbacks is true, which is the
 * default.
 */
using UnityEngine;

public class VisibilitySwitcher : MonoBehaviour
{
	
	
	private Vector3 _initPos;

	public bool ignoreCallbacks = true;
	// Use this for initialization
	void Start () {
	    _initPos = transform.localPosition;
	}
	
	
    public void Show ()
    {
        if (ignoreCallbacks)
        {
            return;
        }
        transform.localPosition = _initPos;
        Debug.Log(this.name + ".SetActive(true)");
	}

    public void Hide()
    {
        if (ignoreCallbacks)
        {
            return;
        }
        transform.position = Vector3.up*10000f;
        Debug.Log(this.name + ".SetActive(false)");
    }
}
