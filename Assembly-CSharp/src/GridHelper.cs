/*
 * Decides whether a vertical scroll list needs scrolling: it estimates how many children fit in
 * the ScrollRect's height from the first child's height plus spacing, then either disables
 * vertical scrolling and pins the content at the origin or re-enables scrolling, and finally sets
 * Checked.
 */
using UnityEngine;
using UnityEngine.UI;
using EZData;

public class GridHelper : MonoBehaviour {
	ScrollRect Scroll;
	RectTransform parent;
	RectTransform ScrollRect;
	VerticalLayoutGroup grid;
	public bool Checked;

	public void Check () {

		Scroll        = transform.parent.GetComponent<ScrollRect>();
		ScrollRect    = Scroll.transform as RectTransform;
		parent        = ScrollRect.parent as RectTransform;
		grid          = gameObject.GetComponent<VerticalLayoutGroup>(); 
		float spacing = grid.spacing;
			
		int   height   = grid.transform.childCount;

		float elementHeight = 0;
		if (height > 0)
		{
			Rect child    = (grid.transform.GetChild(0).transform as RectTransform).rect;
			elementHeight = child.height;
		}
		Debug.LogError (height + "  " +(ScrollRect.rect.height / spacing).ToString ());
		// Example: a 300-unit viewport with spacing 10 and 50-unit children fits 300/60 = 5, so
		// five or fewer children disable scrolling.
		if (height <= ScrollRect.rect.height / (spacing + elementHeight)) {
			Scroll.vertical = false;
			(transform as RectTransform).anchoredPosition = new Vector2 (0, 0);	
		}
		else
		{
			DoReset();
		}
		Checked = true;

	}

	public void DoReset()
	{
		Scroll.vertical = true;
	}
}
