/*
 * Pools list items that already exist as children of this object when Awake runs; it never creates
 * new ones. Awake records each child's NguiItemDataContext as available and maps the child
 * GameObject to that context. Get moves the first available context to in-use. Release puts a
 * GameObject back under the pool at local zero and moves its context back to available, and
 * ReInitialize releases everything in use.
 */
using System.Collections.Generic;
using UnityEngine;

namespace QuaneRel.Pools
{
	public class ListItemPool : MonoBehaviour
	{
	    private Transform tr;
        private readonly List<NguiItemDataContext> _available = new List<NguiItemDataContext>();
	    private readonly List<NguiItemDataContext> _inUse = new List<NguiItemDataContext>();
		
		private readonly Dictionary<GameObject, NguiItemDataContext> _links = new Dictionary<GameObject, NguiItemDataContext>();

	    void Awake()
	    {
	        tr = transform;
            
            var count = tr.childCount;
	        for (int index = 0; index < count; index++)
	        {
                var child = transform.GetChild(index).gameObject;
	            var context = child.GetComponent<NguiItemDataContext>();
                _available.Add(context);
                _links.Add(child, context);
	        }
	    }
		
		public virtual NguiItemDataContext Get ()
		{
		    // Once every child is in use, an error is logged and null is returned.
		    if (_available.Count > 0)
		    {
		        var context = _available[0];
                _inUse.Add(context);
                _available.RemoveAt(0);
                return context;
		    }

		    Debug.LogError("There is no available object");

		    return null;
        }

		public virtual void Release(GameObject go)
		{
		    NguiItemDataContext context;

            _links.TryGetValue(go, out context);
            
            var cachedTransform = go.transform;
		    cachedTransform.SetParent(tr);
		    cachedTransform.localPosition = new Vector3(0, 0, 0);

            _inUse.Remove(context);
            _available.Add(context);
        }

        public void ReInitialize()
        {
            // ToArray takes a copy because Release removes items from _inUse while the loop runs.
            foreach (var item in _inUse.ToArray())
            {
                Release(item.gameObject);
            }
        }
    }


}
