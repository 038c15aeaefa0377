/*
 * Holds inspector references to a DetailViewManager and a transform named Knight.
 */
using QuaneRel.Heroes.DetailCameras;
using UnityEngine;

public class TestDetailView : MonoBehaviour
{
    public DetailViewManager DetailViewManager;
    public Transform Knight;

    void Awake()
    {
    }
}
