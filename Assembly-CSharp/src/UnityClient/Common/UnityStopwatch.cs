/*
 * A frame-driven stopwatch. While it is running, each Update adds that frame's delta time rounded
 * to whole milliseconds, so it advances only if Update is called every frame. Stop keeps the
 * total, and Restart zeroes it.
 */
using UnityEngine;

namespace UnityClient.Common
{
	public class UnityStopwatch : IUpdatable
	{
		private bool isRunning;
		private int _elapsedMilliseconds;

		public UnityStopwatch()
		{ }

		public bool IsRunning
		{
			get { return isRunning; }
		}

		public int ElapsedMilliseconds
		{
			get { return _elapsedMilliseconds; }
		}

		public void Stop()
		{
			isRunning = false;
		}

		public void Start()
		{
			isRunning = true;
		}

		public void Restart()
		{
			_elapsedMilliseconds = 0;
			Start();
		}

		public void Update()
		{
			if (!isRunning)
				return;

			_elapsedMilliseconds += (int)Mathf.Round(Time.deltaTime * 1000);
		}
	}
}
