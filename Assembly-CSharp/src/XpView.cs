/*
 * Scene singleton marking the XP pickup spot; it hides itself in Awake and exposes its world
 * position for distance checks.
 */
using UnityEngine;

public class XpView : MonoBehaviour
{
    public static XpView Instance;

    private Transform _tr;

    private void Awake()
    {
        Instance = this;
        _tr = GetComponent<Transform>();
        Hide();
    }

    public Vector3 Position
    {
        get
        {
            return _tr.position;
        }
    }

    public void Show()
    {
        _tr.gameObject.SetActive(true);
    }

    public void Hide()
    {
        _tr.gameObject.SetActive(false);
    }
}
