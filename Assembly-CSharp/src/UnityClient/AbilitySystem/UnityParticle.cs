/*
 * Wraps one visual effect made of particle systems, legacy animations, animators and an optional
 * sound, and ties it to a ParticlesPool. An effect that is a child of a pool registers itself on
 * Awake. Callers attach it with SetOwnerOrTarget or SetPosition and start it with Launch. Launch
 * records the current parent and local position. Release stops everything, restores that placement
 * and hands the effect back to its pool, either when called directly or after the delay given to
 * Launch.
 */
namespace UnityClient.AbilitySystem
{
	using System.Collections;
	using System.Collections.Generic;
	using QuaneRel.Heroes.Shoot;
	using UnityClient.GameMatch.ShootSystem;
	using UnityEngine;

	public class UnityParticle : MonoBehaviour
	{
		[SerializeField] private Vector3 _Offset;
		[SerializeField] private Vector3 _Rotation;

		private Transform _cachedTr;
		public Transform CachedTr
		{
			get { return _cachedTr; }
		}

		[SerializeField]
		public ParticleSystem[] _particles;

		private Vector3 _initialPosition;
		private Transform _initialParent;
		private ParticlesPool _pool;
		[SerializeField] private Animation[] _animations;

		[SerializeField] protected Animator[] _animators;
		[SerializeField] protected AudioSource sound;
		[SerializeField] protected AudioClip audioClip;
		[SerializeField] protected List<AudioClip> voiceClips;

		private void Awake()
		{
			// Arrays assigned in the inspector are kept; empty ones are filled from this object
			// and all its children.
			if (_particles == null || _particles.Length == 0)
			{
				_particles = GetComponentsInChildren<ParticleSystem>();
			}
			if (_animations == null || _animations.Length == 0)
			{
				_animations = GetComponentsInChildren<Animation>();
			}
			_cachedTr = transform;
			// A root object has no parent that could hold a pool, so it stays unpooled.
			if (_cachedTr.parent == null)
			{
				return;
			}
			AddParticleToPool();
		}

		protected virtual void AddParticleToPool()
		{
			// Looks for the pool component on the direct parent only. Without one, the pool stays
			// null and Release only restores placement.
			SetParticlesPool(_cachedTr.parent.GetComponent<ParticlesPool>());
		}

		public void SetInitialParent(Transform parent)
		{
			_cachedTr.parent = parent;
			_cachedTr.localPosition = Vector3.zero;
		}

		public void SetParticlesPool(ParticlesPool pool)
		{
			_pool = pool;
			if (_pool != null)
			{
				_pool.AddParticle(this);
			}
		}

		public UnityParticle GetChildParticleByName(string particleName)
		{
			// The named direct child must exist and carry a UnityParticle, because the FindChild
			// result is used without a null check.
			return _cachedTr.FindChild(particleName).GetComponent<UnityParticle>();
		}

		public void SetOwnerOrTarget(Transform target)
		{
			_cachedTr.parent = target;
			// Offset and rotation come from the inspector and are applied in the target's local
			// space.
			_cachedTr.localPosition = _Offset;
			_cachedTr.localRotation = Quaternion.Euler(_Rotation);
		}

		public void SetPosition(Vector3 position)
		{
			_cachedTr.position = position;
		}

		public void SetNullParent()
		{
			_cachedTr.parent = null;
		}
		public void LookAt(Vector3 position)
		{
			_cachedTr.LookAt(position);
		}

		public Transform FindChild(string name)
		{
			return _cachedTr.FindChild(name);
		}

		public IThrowable GetThrowableInChild()
		{
			return (IThrowable)_cachedTr.GetComponentInChildren(typeof(IThrowable));
		}

		public void Launch(double delay)
		{
			// Placement is recorded now and again by the delayed Launch, so a move made during the
			// delay becomes the restore point.
			_initialParent = _cachedTr.parent;
			_initialPosition = _cachedTr.localPosition;
			StartCoroutine(InternalLaunchInSec((float)delay));
		}

		public void InitInitialParent()
		{
			_initialParent = _cachedTr.parent;
			_initialPosition = _cachedTr.localPosition;
		}

		public void Launch(float destoyInSec = -1)
		{
			_initialParent = _cachedTr.parent;
			_initialPosition = _cachedTr.localPosition;

			foreach (var p in _particles)
			{
				p.Play();
			}
			foreach (var a in _animations)
			{
				a.Play();
			}
			foreach (var a in _animators)
			{
				a.SetTrigger("play");
			}
			// Sound needs the global sound switch on and a source. The fixed clip and a random
			// voice clip can both play at once.
			if (AudioManager.Instance.IsPlaySounds.Value && sound != null)
			{
				if (audioClip != null)
				{
					sound.clip = audioClip;
					sound.Play();
				}
				if (voiceClips != null && voiceClips.Count > 0)
				{
					// Integer Random.Range excludes its upper bound, so with three voice clips the
					// index is 0, 1 or 2.
					sound.PlayOneShot(voiceClips[Random.Range(0, voiceClips.Count)]);
				}
			}
			// The default of -1 schedules nothing and leaves Release to the caller.
			if (destoyInSec > 0)
			{
				StartCoroutine(InternalReleaseInSec(destoyInSec));
			}
		}

		private IEnumerator InternalReleaseInSec(float destoyInSec)
		{
			yield return new WaitForSeconds(destoyInSec);
			Release();
		}

		private IEnumerator InternalLaunchInSec(float launchInSec)
		{
			yield return new WaitForSeconds(launchInSec);
			Launch();
		}

		public void Stop()
		{
			foreach (var p in _particles)
			{
				p.Stop();
				// Clear removes particles already emitted, so the effect vanishes at once instead
				// of fading out.
				p.Clear();
			}
			foreach (var a in _animations)
			{
				a.Stop();
			}
			if (sound != null && sound.isPlaying)
			{
				sound.Stop();
			}
		}

		public void Release()
		{
			Stop();
			// Before any Launch or InitInitialParent the recorded parent is null, so Release would
			// detach the object to the scene root.
			_cachedTr.parent = _initialParent;
			_cachedTr.localPosition = _initialPosition;
			_cachedTr.localRotation = Quaternion.identity;
			if (_pool != null)
			{
				_pool.ReleaseParticle(this);
			}
		}

		/// <summary>
		/// Editor context-menu command that refills the array from the current children.
		/// </summary>
		[ContextMenu("Init particle array")]
		public void InitParticleArray()
		{
			ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
			_particles = particleSystems;
		}

		[ContextMenu("Disable PlayOnAwake")]
		public void DisablePlayOnAwake()
		{
			ParticleSystem[] particleSystems = GetComponentsInChildren<ParticleSystem>();
			foreach (var ps in particleSystems)
			{
				ps.playOnAwake = false;
			}
		}

	}
}
