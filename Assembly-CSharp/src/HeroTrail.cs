/*
 * A serializable group of particle systems and animations, stored inline in the owner's list, that
 * start and stop together as one trail.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

[Serializable]
public class HeroTrail
{
	[SerializeField]
	private List<ParticleSystem> _particles;

	[SerializeField]
	private List<Animation> _animations;

	public void Play()
	{
		foreach (var particle in _particles)
		{
			particle.Play();
		}

		foreach (var animation in _animations)
		{
			animation.Play();
		}
	}

	public void Stop()
	{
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
