/*
 * Drives one hero's sound. Configure takes effect and voice sources from the hero object and
 * registers them with AudioManager, after which OnDamaged, OnDie and OnAttack play hit, death and
 * attack sounds through them. These calls share voice state: a damage voice blocks the attack
 * effect for the voice source's ClipLengt, and no further damage voice plays while _currentVoice
 * stays DeathVoice. Footsteps come from a repeating timer whose sound id follows both the move
 * type and the surface type, so a surface change made while moving takes effect on the next tick.
 * Owner must be set before Configure, and the three play methods return early while sounds are
 * globally off.
 */
using System;
using QuaneRel.Heroes.Dummies;
using UniRx;
using UnityClient.AudioSystem.Surface;
using UnityClient.Heroes.Models;
using UnityEngine;

public class CharacterAudioManager
{
	private SurfaceType _surfaceType;
	private CharacterSound.MovementEffect _stepSoundId;
	private CharacterSound.MovementEffect _runSoundId;
	/// <summary>
	/// The sound the footstep timer plays on each tick. It is read at tick time, so
	/// owner_OnSurfaceTypeChanged can swap it without restarting the timer.
	/// </summary>
	private CharacterSound.MovementEffect _currentMoveSoundId;
	private CharacterSound.Voice _currentVoice;
	private float _soundInterval;

	private MoveType _moveType = MoveType.Idle;

	private readonly float _runSoundRepeateTime = 0.2665f;
	private readonly float _stepSoundRepeateTime = 0.5f;

	private IDisposable _disposable = Disposable.Empty;
	private IDisposable _damageDisposable = Disposable.Empty;

	private HeroDummy _owner;

	/// <summary>
	/// False while a damage voice is playing. OnAttack then skips the attack effect but still plays
	/// the attack voice.
	/// </summary>
	private bool _canAttakVoice = true;

	private CustomAudioSource<CharacterSound.CharacterEffect> _effectAudioSource;
	private CustomAudioSource<CharacterSound.MovementEffect> _moveAudioSource;
	private CustomAudioSource<CharacterSound.Voice> _voiceAudioSource;

	public HeroDummy Owner
	{
		set { _owner = value; }
	}

	public void Configure()
	{
		GameObject heroObject = _owner.Transform.ToUnityTransform().gameObject;
		if (_owner.IsLocal)
		{
			// Only the local hero moves the shared AudioManager under the main camera, so that
			// object follows the camera's position and rotation.
			AudioManager.Instance.transform.parent = Camera.main.transform;
			AudioManager.Instance.transform.localPosition = Vector3.zero;
			AudioManager.Instance.transform.localRotation = Quaternion.identity;
		}
		var characterType = (CharacterType) _owner.CharacterClassId;
		var sources = heroObject.GetComponents<AudioSource>();
		if (_effectAudioSource == null)
		{
			// The hero object must carry at least two AudioSource components: the first becomes
			// the effect source and the second the voice source. Registration happens once, so
			// later Configure calls keep the existing wrappers.
			AudioSource characterEffectSource = sources[0];
			_effectAudioSource =
				AudioManager.Instance.RegisterCharacterSource<CharacterSound.CharacterEffect>(characterEffectSource,
					characterType);
		}
		if (_voiceAudioSource == null)
		{
			AudioSource voiceSource = sources[1];
			_voiceAudioSource =
				AudioManager.Instance.RegisterCharacterSource<CharacterSound.Voice>(voiceSource, characterType);
		}

		// Sets the Ground step and run ids before any surface event arrives.
		owner_OnSurfaceTypeChanged(SurfaceType.Ground);

		if (!AudioManager.Instance.IsPlaySounds.Value)
		{
			if (_moveAudioSource != null)
			{
				_moveAudioSource.StopPlay();
			}
			if (_effectAudioSource != null)
			{
				_effectAudioSource.StopPlay();
			}
			if (_voiceAudioSource != null)
			{
				_voiceAudioSource.StopPlay();
			}
		}
	}

	public void RemoveAudioSources()
	{
		AudioManager.Instance.RemoveSource(_moveAudioSource);
		AudioManager.Instance.RemoveSource(_effectAudioSource);
		AudioManager.Instance.RemoveSource(_voiceAudioSource);
	}

	public void OnDamaged()
	{
		if (!AudioManager.Instance.IsPlaySounds.Value)
		{
			return;
		}

		_effectAudioSource.PlaySound(CharacterSound.CharacterEffect.Hit, true, -1, true, false);

		if (_currentVoice != CharacterSound.Voice.DeathVoice)
		{
			_voiceAudioSource.PlaySound(CharacterSound.Voice.DamageVoice, true, -1, true, false);
			_currentVoice = CharacterSound.Voice.DamageVoice;
			_canAttakVoice = false;
			// The timer fires after the voice source's ClipLengt, read after the damage voice
			// starts; a value of 1.5 gives 1500 ms. It then re-allows the attack effect and
			// disposes itself.
			_damageDisposable =
				 Observable.Timer(TimeSpan.FromMilliseconds(_voiceAudioSource.ClipLengt * 1000))
					 .Subscribe(_ =>
					 {
						 _canAttakVoice = true;
						 _damageDisposable.Dispose();
					 });
		}
	}

	public void OnDie()
	{
		if (!AudioManager.Instance.IsPlaySounds.Value)
		{
			return;
		}
		// Set before playing, so any later OnDamaged skips the damage voice.
		_currentVoice = CharacterSound.Voice.DeathVoice;
		_voiceAudioSource.StopPlay();
		_voiceAudioSource.PlaySound(CharacterSound.Voice.DeathVoice, true, -1, true, false);
		_effectAudioSource.StopPlay();
		_effectAudioSource.PlaySound(CharacterSound.CharacterEffect.Death, true, -1, true, false);
	}

	public void OnAttack()
	{
		if (!AudioManager.Instance.IsPlaySounds.Value)
		{
			return;
		}
		if (_canAttakVoice)
		{
			if (_owner.Melee)
			{
				_effectAudioSource.StopPlay();
				int id = 0;
				if (_owner.Actor.Info.Character.Class.Melee)
				{
					// Integer Random.Range excludes its upper bound, so the attack variant id is 0
					// to 4. A class that is not melee keeps id 0.
					id = UnityEngine.Random.Range(0, 5);
				}
				_effectAudioSource.PlaySound(CharacterSound.CharacterEffect.Attack, false, id, true, false);
			}
			else
			{
				_effectAudioSource.StopPlay();
				_effectAudioSource.PlaySound(CharacterSound.CharacterEffect.Attack, true, 0, true, false);
			}
		}
		_voiceAudioSource.PlaySound(CharacterSound.Voice.AttackVoice, true, -1, false, false);
	}

	private void owner_OnMoveTypeChanged(MoveType moveType)
	{
		_moveType = moveType;
		switch (moveType)
		{
			case MoveType.Step:
				_disposable.Dispose();
				_currentMoveSoundId = _stepSoundId;
				_soundInterval = _stepSoundRepeateTime;
				break;
			case MoveType.Run:
				_disposable.Dispose();
				_currentMoveSoundId = _runSoundId;
				_soundInterval = _runSoundRepeateTime;
				break;
			case MoveType.Idle:
				_disposable.Dispose();
				break;
		}

		// One sound plays at once and the interval then repeats it. For example, Run ticks every
		// 266.5 ms and Step every 500 ms.
		if (moveType != MoveType.Idle)
		{
			_moveAudioSource.PlaySound(_currentMoveSoundId, false, -1, false, false);
			_disposable =
				Observable.Interval(TimeSpan.FromMilliseconds(_soundInterval * 1000))
					.Subscribe(_ => _moveAudioSource.PlaySound(_currentMoveSoundId, true, -1, false, false));
		}
	}

	private void owner_OnSurfaceTypeChanged(SurfaceType surfaceType)
	{
		if (surfaceType == SurfaceType.Unknown)
			surfaceType = SurfaceType.Ground;

		// Captured before the ids change, this records whether the timer held the step sound
		// rather than the run sound, so the new surface's matching variant replaces it. For
		// example, running on Ground holds GroundRun, so moving to Wood yields WoodRun. Surfaces
		// other than the four listed leave both ids unchanged.
		var stepSoundChanged = _currentMoveSoundId == _stepSoundId;
		switch (surfaceType)
		{
			case SurfaceType.Ground:
				_stepSoundId = CharacterSound.MovementEffect.GroundStep;
				_runSoundId = CharacterSound.MovementEffect.GroundRun;
				break;

			case SurfaceType.Stone:
				_stepSoundId = CharacterSound.MovementEffect.StoneStep;
				_runSoundId = CharacterSound.MovementEffect.StoneRun;
				break;

			case SurfaceType.Wood:
				_stepSoundId = CharacterSound.MovementEffect.WoodStep;
				_runSoundId = CharacterSound.MovementEffect.WoodRun;
				break;
			case SurfaceType.Water:
				_stepSoundId = CharacterSound.MovementEffect.WaterStep;
				_runSoundId = CharacterSound.MovementEffect.WaterRun;
				break;
		}
		if (stepSoundChanged)
		{
			_currentMoveSoundId = _stepSoundId;
		}
		else
		{
			_currentMoveSoundId = _runSoundId;
		}
	}

	public void Destroy()
	{
		// Only the movement timer is disposed here. Registered sources stay registered until
		// RemoveAudioSources is called.
		_disposable.Dispose();
	}
}
