/*
 * Numbers a chain of fast strikes from 1 to 4 and tells fast strikes from power strikes by charge
 * time, measured from PrepareAttack. A fast strike with no follow-up within the maximum gap resets
 * the chain.
 */
using System;

using SimpleLogger;
using UniRx;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace UnityClient.Heroes.Views.Handlers
{
	public class StrikeHandler
	{
		private const int STRIKES_COUNT = 4;

		private readonly float _maxTimeBetweenStrikes;
		private readonly float _minChargingTime;

		private float _startPrepareAttackTime;
		private int _currentStrikeNumber;

		private IDisposable _strikeDisposable = Disposable.Empty;

		public StrikeHandler(float maxTimeBetweenStrikes, float minChargingTime)
		{
			_maxTimeBetweenStrikes = maxTimeBetweenStrikes;
			_minChargingTime = minChargingTime;
		}

		public void PrepareAttack()
		{
			_startPrepareAttackTime = Time.time;
		}

		public StrikeType StrikeType
		{
			get
			{
				// Read live from Time.time: with minChargingTime 0.3, a query 0.2 s after
				// PrepareAttack gives Fast and one at 0.5 s gives Power.
				var type = Time.time - _startPrepareAttackTime <= _minChargingTime
					? StrikeType.Fast
					: StrikeType.Power;

				return type;
			}
		}

		/// <summary>
		/// Power strikes always count as strike 1.
		/// </summary>
		public int StrikeNumber => StrikeType == StrikeType.Fast ? _currentStrikeNumber : 1;

		public bool SeriesNotLaunched => _currentStrikeNumber == 0;

		public void Strike()
		{
			if (StrikeType != StrikeType.Fast)
			{
				Reset();
				return;
			}

			// Wraps after the fourth strike: 4 becomes 0 here, then 1.
			if (_currentStrikeNumber == STRIKES_COUNT)
			{
				_currentStrikeNumber = 0;
			}

			_currentStrikeNumber++;

			_strikeDisposable.Dispose();
			// Seconds are converted to milliseconds, so 0.8 becomes 800 ms; each fast strike
			// restarts this window.
			_strikeDisposable = Observable.Timer(TimeSpan.FromMilliseconds(_maxTimeBetweenStrikes * 1000f))
			                              .Subscribe(_ =>
			                              {
				                              Reset();
			                              });
		}

		public void Reset()
		{
			Logger.Log();

			_strikeDisposable.Dispose();
			_currentStrikeNumber = 0;
		}
	}
}
