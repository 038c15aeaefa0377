/*
 * Starts and stops a group of particle systems and animations as one effect. While it plays with a
 * target, the object turns toward that target every frame.
 */
using System;
using System.Collections.Generic;

using UniRx;
using UnityEngine;

public class HeroRay : MonoBehaviour
{
	[SerializeField]
	private List<ParticleSystem> _particles;

	[SerializeField]
	private List<Animation> _animations;

	private IDisposable _targetDisposable = Disposable.Empty;

	public void Play(Transform target = null)
	{
		// Ends the look-at from any earlier Play, so only one per-frame subscription runs at a
		// time.
		_targetDisposable.Dispose();

		foreach (var particle in _particles)
		{
			particle.Play();
		}

		foreach (var animation in _animations)
		{
			animation.Play();
		}

		if (target != null)
		{
			// With no target the ray keeps the facing it already had.
			_targetDisposable = Observable.EveryUpdate()
			                              .Subscribe(_ =>
			                              {
				                              transform.LookAt(target);
			                              });
		}
	}

	public void Stop()
	{
		_targetDisposable.Dispose();

		foreach (var particle in _particles)
		{
			particle.Stop();
		}

		foreach (var animation in _animations)
		{
			animation.Stop();
		}
	}
}
