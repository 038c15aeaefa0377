/*
 * Keeps a registry from string keys to SearchingElement components, so other code can look scene
 * objects up by key. Initialize runs once, from OnStart or an earlier explicit call, and registers
 * every loaded SearchingElement, including inactive ones, under its own key. Dynamic elements also
 * register themselves through AddDynamicElement under numbered keys such as "Enemy_0" and
 * "Enemy_1", and remove one such entry when destroyed. Lookups either take an exact key, or
 * collect the dynamic entries whose key contains a substring and pick the first, the last or an
 * indexed one.
 */
using System.Collections.Generic;
using UnityEngine;

public class ElementFinderOnScene : MonoSingleton<ElementFinderOnScene> 
{
	#region Private vars
	
	/// <summary>
	/// A dynamic element present at Initialize can appear twice: under its plain key from
	/// PrepareElements and under a numbered key.
	/// </summary>
	private Dictionary<string, SearchingElement> _searchingElements;

	private bool _wasInit;
	private GameObject _root;

	#endregion

	#region Unity lifecycle

	protected override void OnAwake()
	{
		base.OnAwake();
		this._searchingElements = new Dictionary<string, SearchingElement>();
	}
	
	protected override void OnStart()
	{
		base.OnStart();
		Initialize();
	}
	#endregion

	private void PrepareElements()
	{
		// FindObjectsOfTypeAll also returns inactive objects, so elements on disabled objects are
		// registered too.
		foreach(SearchingElement elem in Resources.FindObjectsOfTypeAll<SearchingElement>())
			AddSearchingElement(elem);
				
		Debug.LogFormat("[ElementFinderOnScene] PrepareElements - was found: {0} elements", _searchingElements.Count);

	}

	private void AddSearchingElement(SearchingElement element)
	{
		// For a duplicate plain key, an error is logged and the first registration is kept.
		if(this._searchingElements.ContainsKey(element.Key))
			Debug.LogErrorFormat("[ElementFinderOnScene] AddSearchingElement - given key already exist in dictionary : {0}",element.Key);
		else
			this._searchingElements.Add(element.Key, element);
	}

	public void AddDynamicElement(SearchingElement element)
	{

		// Finds the lowest free suffix: with "Enemy_0" taken, the element is stored as "Enemy_1".
		// A suffix freed by a removal is reused, because the search restarts at 0.
		int index = 0;
		string newElementKey = string.Format("{0}_{1}", element.Key, index);
		while(_searchingElements.ContainsKey(newElementKey))
		{
			++index;
			newElementKey = string.Format("{0}_{1}", element.Key, index);
		}
		_searchingElements.Add(newElementKey, element);

	}

	private void CheckParentOfFinder()
	{
		_root = transform.root.gameObject;
	}

	public void Initialize()
	{
		// Later calls do nothing, so an explicit call before OnStart does not register elements
		// twice.
		if (_wasInit)
		{
			return;
		}

		CheckParentOfFinder();
		PrepareElements();
		_wasInit = true;
	}

	/// <summary>
	/// Removes the "Key_n" entry that holds the given element, whatever its n; entries of other
	/// elements, such as "Slot2_0" for "Slot", are kept.
	/// </summary>
	public void RemoveDynamicElement(SearchingElement searchingElement)
	{
		List<SearchingElement> dynamicalElements = new List<SearchingElement>();
		foreach(KeyValuePair<string,SearchingElement> item in _searchingElements)
		{
			// This pass only decides whether to go on: if no dynamic entry's key contains the
			// element's key, nothing is removed.
			if(item.Key.Contains(searchingElement.Key) && item.Value.IsIsDynamical)
			{
				dynamicalElements.Add(item.Value);
			}	
		}
		if(dynamicalElements.Count == 0)
		{
			return;
		}
		else 
		{
			string searchingKey = null;
			foreach(KeyValuePair<string,SearchingElement> item in _searchingElements)
			{
				// Matching both the instance and the prefix leaves the plain-key entry from
				// PrepareElements in place; only the first numbered entry that matches is removed.
				if(item.Value == searchingElement && item.Key.StartsWith(searchingElement.Key + "_"))
				{
					searchingKey = item.Key;
					break;
				}
			}
			if(searchingKey != null)
				_searchingElements.Remove(searchingKey);
		}
	}

	/// <summary>
	/// Exact-key lookup; returns null when the key is absent.
	/// </summary>
	public SearchingElement GetElement(string key)
	{
		SearchingElement element = null;
		this._searchingElements.TryGetValue(key, out element);
		return element;
	}

	public SearchingElement GetDynamicalElement(string key, SearchingElement.DynamicalElementType elementType)
	{
		SearchingElement element = null;
		List<SearchingElement> dynamicalElements = new List<SearchingElement>();
		foreach(KeyValuePair<string,SearchingElement> item in _searchingElements)
		{
			// Substring match: key "Slot" also collects entries under "Slot2_0". The plain-key
			// entry of a dynamic element counts as well, so one element can appear twice in the
			// list.
			if(item.Key.Contains(key) && item.Value.IsIsDynamical)
			{
				dynamicalElements.Add(item.Value);
			}	
		}
		if(dynamicalElements.Count == 0)
		{
			return null;
		}
		else if(elementType == SearchingElement.DynamicalElementType.First)
		{
			element = dynamicalElements[0];
		}
		else 
		{
			int lastIndex = dynamicalElements.Count - 1;
			element = dynamicalElements[lastIndex];
		}
		Debug.LogFormat("[ElementFinderOnScene] GetDynamicalElement - search element key: {0} element, element type {1}, result: {2}",key, elementType, element.transform.position);
		return element;
	}
	public SearchingElement GetDynamicalElement(string key, int index)
	{
		Debug.LogFormat("[ElementFinderOnScene] GetDynamicalElement - search element key: {0} element, index {1}",key, index);
		SearchingElement element = null;
		List<SearchingElement> dynamicalElements = new List<SearchingElement>();
		foreach(KeyValuePair<string,SearchingElement> item in _searchingElements)
		{
			if(item.Key.Contains(key) && item.Value.IsIsDynamical)
			{
				dynamicalElements.Add(item.Value);
			}	
		}
		if(dynamicalElements.Count == 0)
		{
			return null;
		}
		else if(index >= 0 && index < dynamicalElements.Count)
		{
			element = dynamicalElements[index];
		}
		if(element!=null)
		{
			Debug.LogFormat("[ElementFinderOnScene] GetDynamicalElement - search element key: {0} element, index {1}, result: {2}",key, index, element.transform.position);	
		}
		else
		{
			Debug.LogFormat("[ElementFinderOnScene] GetDynamicalElement - did not find element with this key");
		}
		return element;
	}
}
