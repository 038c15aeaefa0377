/*
 * Marks a spherical area of one surface type and, once tracking starts, tells each interactor
 * inside it which surface it is on. The area registers with SurfaceSoundManager on Awake if one
 * exists. SetSurfaceInteractors must be called before StartTracking.
 */
namespace UnityClient.AudioSystem.Surface
{
	using System.Collections.Generic;
	using Common;
	using UnityEngine;

	public class SurfaceSoundAreaHelper : MonoBehaviour
	{
		public SurfaceType SurfaceType = SurfaceType.Ground;
		public float Radius = 5f;
		public FormFactor FormFactor;

		private Transform _cachedTr;
		private List<ISurfaceInteractor> _surfaceInteractors;

		private void Awake()
		{
			_cachedTr = transform;

			if(SurfaceSoundManager.Instance != null)
			SurfaceSoundManager.Instance.AddSoundArea(this);
		}

		public void SetSurfaceInteractors(List<ISurfaceInteractor> surfaceInteractors)
		{
			_surfaceInteractors = surfaceInteractors;
		}

		public void StartTracking()
		{
			// Runs the check at once and then every second, calling the method by name.
			InvokeRepeating("TraceHeroes",0, 1);
		}

		private void TraceHeroes()
		{
			foreach (var surfaceInteractor in _surfaceInteractors)
			{
				// Squared distances avoid a square root. With Radius 5 the limit is 25, so an
				// interactor 4 units away (16) is inside, and the boundary itself counts as
				// inside.
				if ((surfaceInteractor.Position - _cachedTr.position).sqrMagnitude <= (Radius * Radius))
				{
					surfaceInteractor.InteractWithSurface(SurfaceType);
				}
			}
		}
	}
}
