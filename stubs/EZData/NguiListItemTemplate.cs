// Stand-in for NData's item template: the inactive view that a list binding copies for each item.
using EZData;
using UnityEngine;

public class NguiListItemTemplate : MonoBehaviour
{
    /// <summary>
    /// A live copy of the template showing the item; it gets an item data context if it has none.
    /// </summary>
    public GameObject Instantiate(Context itemContext, int index)
    {
        var view = (GameObject)Object.Instantiate(gameObject);
        Destroy(view.GetComponent<NguiListItemTemplate>());
        view.SetActive(true);
        var data = view.GetComponent<NguiItemDataContext>();
        if (data == null)
        {
            data = view.AddComponent<NguiItemDataContext>();
        }
        data.SetContext(itemContext);
        return view;
    }
}
