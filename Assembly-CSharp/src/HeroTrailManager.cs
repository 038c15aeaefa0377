/*
 * Keeps at most one trail playing, chosen by strike number, and stops the previous trail first.
 */
using System.Collections.Generic;

using UniRx;
using UnityEngine;

public class HeroTrailManager : MonoBehaviour
{
	public List<HeroTrail> trails = new List<HeroTrail>();

	private HeroTrail _lastTrail;

	public void Init()
	{
		foreach (var trail in trails)
		{
			trail.Stop();
		}
	}

	public void Play(int strikeId)
	{
		Stop();

		// strikeId is one-based, so strikeId 2 plays trails[1]; a number above trails.Count only
		// stops the current trail.
		if (trails.Count >= strikeId)
		{
			_lastTrail = trails[strikeId - 1];
			if (_lastTrail != null)
			{
				_lastTrail.Play();
			}
		}
	}

	public void Stop()
	{
		if (_lastTrail != null)
		{
			_lastTrail.Stop();
			_lastTrail = null;
		}
	}
}
