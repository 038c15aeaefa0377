/*
 * Wraps a game object's repeating invoke. Schedule records the interval and starts repetition with
 * inTime and timeInSec. Adding and removing repeatables forward to the object. Destroy cancels
 * invoking before destroying the object.
 */
using Uniject;
using UnityClient.Unsorted;

namespace UnityClient
{
	/// <summary>
	/// Timer fiber call invoke repeatable in pointed time
	/// </summary>
	public class TimerFiber : TestableComponent, IDestoyable
	{
		private float _interval;
		
		public TimerFiber(TestableGameObject obj)
			: base(obj)
		{
			obj.name = "Timer fiber";
		}

		public float Interval
		{
			get { return _interval; }
		}

		public void Schedule(float inTime, float timeInSec)
		{
			// Interval reports the period passed here, not inTime.
			_interval = timeInSec;
			Obj.StartInvokeRepeating(inTime, timeInSec);
		}

		public void AddInvokeRepeatable(IInvokeRepeatable repeatable)
		{
			Obj.AddInvokeRepeatable(repeatable);
		}
		public bool RemoveRepeatable(IInvokeRepeatable repeatable)
		{
			return Obj.RemoveInvokeRepeatable(repeatable);
		}

		public void Destroy()
		{
			Obj.CancelInvoke();
			Obj.Destroy();
		}
	}
}
