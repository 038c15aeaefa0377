/*
 * Scales its own transform with a DOTween tween. Start first snaps the scale to a uniform
 * _scaleFrom, then tweens to _scaleToVector over _duration seconds if _animateOnStart is set. The
 * setters only store values, so they take effect on the next Reset or StartAnimation call.
 */
using UnityEngine;
using DG.Tweening;

public class BacklightAnimation : MonoBehaviour
{
	#region Animation data

	[SerializeField] 
	private bool _animateOnStart;

	[SerializeField]
	private float _duration = 1f;

	[SerializeField] 
	private float _scaleFrom = 1f;

	[SerializeField]
	private float _scaleTo = 1f;

	[SerializeField]
	private Vector3 _scaleToVector = Vector3.one;

	private Transform _targetObject;

	#endregion
		
	private void Awake()
	{
		_targetObject = transform;
	}

	public void Reset()
	{
		_targetObject.localScale = new Vector3(_scaleFrom, _scaleFrom, _scaleFrom);
	}

	[ContextMenu("Start Animation")]
	public void StartAnimation()
	{
		_targetObject.DOScale(_scaleToVector, _duration);
	}
	
	public void SetScaleTo(float scaleTo)
	{
		_scaleTo = scaleTo;
		// A float target becomes uniform, e.g. 1.5 gives (1.5, 1.5, 1.5); only _scaleToVector
		// feeds the tween.
		_scaleToVector = new Vector3(_scaleTo, _scaleTo, _scaleTo);
	}

	public void SetScaleTo(Vector3 scaleTo)
	{
		_scaleToVector = scaleTo;
	}

	public void SetScaleFrom(float scaleFrom)
	{
		_scaleFrom = scaleFrom;
	}

	public void SetDuration(float duration)
	{
		_duration = duration;
	}

	private void Start()
	{
		Reset();
		if (_animateOnStart)
			StartAnimation();
	}

	private void Update()
	{
	}
}
