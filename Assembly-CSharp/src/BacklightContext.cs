/*
 * Wraps one instantiated highlight GameObject for data binding. Configure stores the object,
 * publishes its transform, and caches its BacklightAnimation and ImageColorize components. The
 * remaining methods forward to those components or toggle the object, so Configure has to run
 * first.
 */
using EZData;
using UnityEngine;

public class BacklightContext : Context
{
	private GameObject _backlightGO;
	private BacklightAnimation _backlightAnimation;
	private ImageColorize _imageColorize;
	
	public BacklightContext() : base() {}
	
	#region Fields
	
	private readonly Property<Transform> _privateBacklightTransformProperty = new Property<Transform>();
	public Property<Transform> BacklightTransformProperty {
		get { return _privateBacklightTransformProperty; }
	}
	
	public Transform BacklightTransform {
		get { return BacklightTransformProperty.GetValue(); }
		set { BacklightTransformProperty.SetValue(value); }
	}	
	
	#endregion
	
	
	public void Configure(GameObject go)
	{
		_backlightGO = go;
		BacklightTransform = go.transform;

		// GetComponent returns null when the prefab lacks the component. The animation or colour
		// calls below would then dereference null.
		_backlightAnimation = go.GetComponent<BacklightAnimation>();

		_imageColorize = go.GetComponent<ImageColorize>();
	}

	public void SetPosition(Vector3 position)
	{
		// Moves the object to the given position, which AssistantHelper has already converted to
		// UI space.
		BacklightTransform.position = position;
	}

	// ----- animation ----
	
	public void StartAnimation()
	{
		_backlightAnimation.StartAnimation();
	}
	
	public void SetScaleTo(float scaleTo)
	{
		_backlightAnimation.SetScaleTo(scaleTo);
	}
	
	public void SetScaleTo(Vector3 scaleTo)
	{
		_backlightAnimation.SetScaleTo(scaleTo);
	}

	public void SetScaleFrom(float scaleFrom)
	{
		_backlightAnimation.SetScaleFrom(scaleFrom);
	}
	public void SetDuration(float duration)
	{
		_backlightAnimation.SetDuration(duration);
	}

	public void Reset()
	{
		_backlightAnimation.Reset();
	}

	// ----- actions ----

	
	public void Show()
	{
		_backlightGO.SetActive(true);
	}
	
	public void Hide()
	{
		_backlightGO.SetActive(false);
	}
	
	public void Destroy()
	{
		// DestroyImmediate removes the object at once rather than at frame end. The transform
		// property and _imageColorize keep their old references.
		GameObject.DestroyImmediate(_backlightGO);
		_backlightGO = null;
		_backlightAnimation = null;
	}

	public void SetImageColor(Color color)
	{
		_imageColorize.SetImageColor(color);
	}

	public void SetImageAlpha(float alpha)
	{
		_imageColorize.SetImageAlpha(alpha);
	}
}
