/*
 * On click, springs the parent NGUI scroll view so this object's x and z come to the panel's
 * origin while its own local y is kept.
 */
using UnityEngine;

public class CenterOnObject : MonoBehaviour
{
    public UIScrollView dragPanel;
    private UIGrid _grid;

    private void Start()
    {
        if (dragPanel == null)
        {
            dragPanel = NGUITools.FindInParents<UIScrollView>(gameObject);
        }
        _grid = NGUITools.FindInParents<UIGrid>(gameObject);
    }

    public void OnClick()
    {
        if (dragPanel == null)
        {
            return;
        }
        
        // Grid bounds are refreshed before the position is measured.
        _grid.SetMinMaxPositions();
        Vector3 cv = dragPanel.transform.worldToLocalMatrix.MultiplyPoint3x4(this.transform.position);
        cv = new Vector3(cv.x, this.transform.localPosition.y, cv.z);

        // Targets the negated offset as the panel position, with spring strength 5.
        SpringPanel.Begin(dragPanel.gameObject, -cv, 5f);
    }
}
