/*
 * Eases a Transform or a Vector3 data property toward a configured end position. Configure must be
 * called first. Start subscribes a per-frame update that lerps the current value by the fraction
 * _time toward the end. Within about 0.07 units it publishes true on MoveFinished and
 * unsubscribes. Starting again disposes any running update, so one move runs at a time.
 */
using System;
using EZData;
using UnityEngine;
using UniRx;

namespace QuaneRel.Utils
{
	public class EasyInOutHandler
	{
		private float _time;
		private Vector3 _startPosition;
		private Vector3 _endPosition;
		private IDisposable _updateDisposabe;

		private readonly ISubject<bool> _moveFinished = new Subject<bool>();

		public ISubject<bool> MoveFinished
		{
			get { return _moveFinished; }
		}

		public void Configure(Vector3 startPosition, Vector3 endPosition, float time)
		{
			_startPosition = startPosition;
			_endPosition = endPosition;
			_time = time;
		}

		public void Start(Transform transform)
		{
			if (_updateDisposabe != null)
				_updateDisposabe.Dispose();
			_updateDisposabe = Observable.EveryUpdate().Subscribe(_ => { Execute(transform); });
		}

		private void Execute(Transform transform)
		{
			// Example: with _time 0.2 each frame covers 20% of the remaining distance, so motion
			// slows near the end.
			transform.position = Vector3.Lerp(transform.position, _endPosition, _time );

			if ((_endPosition - transform.position).sqrMagnitude < 0.005f)
			{
				_moveFinished.OnNext(true);
				_updateDisposabe.Dispose();
			}
		}
		
		public void Start(Property<Vector3> positionProperty)
		{
			if (_updateDisposabe != null)
				_updateDisposabe.Dispose();
			_updateDisposabe = Observable.EveryUpdate().Subscribe(_ => { Execute(positionProperty); });
		}

		private void Execute(Property<Vector3> positionProperty)
		{
			positionProperty.SetValue(Vector3.Lerp(positionProperty.GetValue(), _endPosition, _time), false);

			if ((_endPosition - positionProperty.GetValue()).sqrMagnitude < 0.005f)
			{
				_moveFinished.OnNext(true);
				_updateDisposabe.Dispose();
			}
		}
	}
}
