/*
 * Marks a scene object so ElementFinderOnScene can find it by a serialized key, and exposes its
 * settings read-only. Dynamic elements add themselves to the finder in Start under a numbered key
 * and remove that entry in OnDestroy. Static ones are registered only when the finder scans the
 * scene.
 */
using UnityEngine;

public class SearchingElement : MonoBehaviour
{
	public enum DynamicalElementType
	{
		First,
		Last
	}
	#region  Serialize fields
	[SerializeField]
	private string 								_key 			= string.Empty;
	[SerializeField]
	private string								_cameraTag		= string.Empty;
	[SerializeField]
	private bool								_isItUIElement;
	[SerializeField]
	private bool								_isItDynamical;
	[SerializeField]
	private DynamicalElementType				_elementType;
	#endregion

	private ElementFinderOnScene _elementFinder;

	#region Properties
	public string Key
	{
		get { return _key; }
	}

	public string CameraTag
	{
		get { return _cameraTag; }
	}

	public bool IsItUIElement
	{
		get { return _isItUIElement; }
	}
	
	public bool IsIsDynamical
	{
		get { return _isItDynamical; }
	}
	
	public DynamicalElementType ElementType
	{
		get { return _elementType; }
	}
	#endregion


	private void Awake()
	{
		// Fetched in Awake so that Start and OnDestroy use the same finder without looking it up
		// again.
		_elementFinder = ElementFinderOnScene.Instance;
	}
	private void Start()
	{
		if(_isItDynamical)
		{
			_elementFinder.AddDynamicElement(this);
		}
	}
	private void OnDestroy() 
	{
		if(_isItDynamical)
		{
			_elementFinder.RemoveDynamicElement(this);
		}
	}
}
