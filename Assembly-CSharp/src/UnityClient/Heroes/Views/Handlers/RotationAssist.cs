/*
 * Turns the owner hero toward an enemy when the player moves backward or sideways, using one of
 * two timed modes. When the owner is hit, the attacker is remembered. A Speed value under a
 * threshold, with Angle past a side threshold, then turns the hero toward that attacker for 24
 * frames. Otherwise a NearestTarget emission that is in attack range, behind or beside the hero,
 * locks on for 18 frames. Both modes need fresh move input, never overlap, and publish the
 * resulting rotation on Finish. The JoystickAssist setting decides whether any of this is wired.
 */
using System;
using System.Linq;

using QuaneRel.Shared;
using SimpleLogger;
using SlimMath;
using SlimMathExtensions;
using UniRx;
using UnityClient.GameMatch.ShootSystem;
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace UnityClient.Heroes.Views.Handlers
{
	public class RotationAssist : IDestoyable
	{
		private readonly IInputController _inputController;

		private Hero _owner;
		private float _attackDistanceSqr;
		/// <summary>
		/// Mirrors the JoystickAssist setting as last applied; while false, no triggers are
		/// subscribed and Stop does nothing.
		/// </summary>
		private bool _assistON;

		/// <summary>
		/// Set by move or backward input and cleared when either mode starts, so each mode needs
		/// new movement input before it can fire again.
		/// </summary>
		private bool _moved;

		/// <summary>
		/// The last hero that damaged the owner; cleared by its death, by the 90-frame timer, or
		/// when focus on it ends.
		/// </summary>
		private IAttacker _lastAttacker;
		private float _focusOnLastOffenderSpeed;

		/// <summary>
		/// Publishes the owner's rotation each time a mode ends.
		/// </summary>
		public readonly ISubject<Quaternion> Finish = new Subject<Quaternion>();

		/// <summary>
		/// Speed and Angle are written from outside; Speed values drive Phase 1, and both are read
		/// as conditions in Phase 2.
		/// </summary>
		public readonly IReactiveProperty<float> Speed = new ReactiveProperty<float>();
		public readonly IReactiveProperty<float> Angle = new ReactiveProperty<float>();

		private IDisposable _focusOnLastOffenderListener = Disposable.Empty;
		private IDisposable _focusOnNearestTargetListener = Disposable.Empty;
		private IDisposable _stopAssistOnDeadListener = Disposable.Empty;
		private IDisposable _attackerDieDisposable = Disposable.Empty;

		private IDisposable _focusOnLastOffenderUpdateDisposable = Disposable.Empty;
		private IDisposable _focusOnLastOffenderTimerDisposable = Disposable.Empty;

		private IDisposable _autoLockOnTargetUpdateDisposable = Disposable.Empty;
		private IDisposable _autoLockOnTargetTimerDisposable = Disposable.Empty;

		public RotationAssist(IInputController inputController)
		{
			_inputController = inputController;
		}

		/// <summary>
		/// Setting this to false only mutes both triggers, leaving the subscriptions in place; it
		/// can be read only inside the class.
		/// </summary>
		public bool Enabled
		{
			private get; set;
		}

		public void Configure(Hero owner)
		{
			_owner = owner;

			// Subscribed once here; ReConfigure only re-reads the setting.
			_inputController.InputInfoUpdated += inputController_InputInfoUpdated;

			SetupAssist();
		}

		public void ReConfigure()
		{
			SetupAssist();
		}

		private void SetupAssist()
		{
			// Once on, a later call can only switch the assist off, when the setting has been
			// cleared; it never subscribes a second time.
			if (_assistON)
			{
				if (!SettingsDataSerializer.Instance.SettingsData.JoystickAssist)
				{
					SwitchOff();
				}
				return;
			}
			else
			{
				_assistON = SettingsDataSerializer.Instance.SettingsData.JoystickAssist;
				if (!_assistON)
				{
					return;
				}
			}

			// Squared so that range checks can compare against sqrMagnitude; for example,
			// AttackDistance 3 gives 9.
			_attackDistanceSqr = _owner.Info.Character.Class.AttackDistance * _owner.Info.Character.Class.AttackDistance;
			_owner.OnDamaged += owner_OnDamaged;

			_focusOnLastOffenderSpeed = FuseboxxManager.Instance.GetFocusOnLastOffenderSpeed();

			// Ends any running mode when the owner dies.
			_stopAssistOnDeadListener = _owner.IsDead
			                                  .Where(v => v)
			                                  .Subscribe(_ =>
			                                  {
				                                  Stop();
			                                  });


			Enabled = true;

			#region Phase 1, should make focus on last offender

			// Fires on each Speed value and checks Angle's current value. For example, an Angle
			// below the left threshold, a speed under its threshold and a remembered attacker
			// behind on that side start the focus.
			var shouldMakeFocusOnLastOffenderObservable = Speed.Where(s => Enabled && _moved)
			                                                   .Where(s => s < FuseboxxManager.Instance.GetFocusOnLastOffenderHeroSpeedThreshold())
			                                                   .Where(s => Angle.Value < FuseboxxManager.Instance.GetFocusOnLastOffenderLeftAngleThreshold() || Angle.Value > FuseboxxManager.Instance.GetFocusOnLastOffenderRightAngleThreshold())
			                                                   .Where(v => !IsInFocusOnLastOffender && !IsInAutoLockOnTarget && CanMakeFocus(Angle.Value));

			_focusOnLastOffenderListener = shouldMakeFocusOnLastOffenderObservable
				.Subscribe(_ =>
				{
					StartFocusOnLastOffender();
				});

			#endregion

			#region Phase 2, should fosuc on the nearest target

			// A NearestTarget value passes only if Speed lies strictly between the bottom and top
			// thresholds.
			var shouldFocusOnNearestTargetObservable = _owner
				.NearestTarget
				.Where(s => Enabled && _moved)
				.Where(v => Speed.Value < FuseboxxManager.Instance.GetNearestTargetHeroTopSpeedThreshold() && Speed.Value > FuseboxxManager.Instance.GetNearestTargetHeroButtomSpeedThreshold())
				.Where(s => Angle.Value < FuseboxxManager.Instance.GetNearestTargetLeftAngleThreshold() || Angle.Value > FuseboxxManager.Instance.GetNearestTargetRightAngleThreshold())
				.Where(v => !IsInFocusOnLastOffender && !IsInAutoLockOnTarget)
				.Where(target => CanFosucOnNearestTarget(target, Angle.Value));

			_focusOnNearestTargetListener = shouldFocusOnNearestTargetObservable.Subscribe(StartAutoLockOnTarget);

			#endregion
		}

		private void inputController_InputInfoUpdated(InputInfo info)
		{
			if (IsInFocusOnLastOffender || IsInAutoLockOnTarget)
			{
				return;
			}

			// Ignored while a mode runs, so input during the turn cannot re-arm a trigger.
			_moved = info.MovementType == MovementType.Backward || info.InputType == InputType.MOVE;
		}

		/// <summary>
		/// Remembers the attacker for 90 update frames, or until it dies, whichever comes first. A hit
		/// without a known attacker is ignored.
		/// </summary>
		private void owner_OnDamaged(IAttacker attacker, int damage, float chargeK, int abilityId)
		{
			if (attacker == null)
				return;
			_lastAttacker = attacker;

			_attackerDieDisposable.Dispose();
			// If the attacker dies first it is forgotten, which makes a running focus stop on its
			// next frame.
			_attackerDieDisposable = _lastAttacker.IsDead
			                                                               .Where(v => v)
			                                                               .Subscribe(_ =>
			                                                               {
				                                                               _lastAttacker = null;
				                                                               _attackerDieDisposable.Dispose();
			                                                               });

			// After 90 frames the attacker is forgotten, unless focus on it is running; in that
			// case StopFocusOnLastOffender clears it instead.
			Observable.TimerFrame(90,
				                  FrameCountType.Update)
			          .Subscribe(_ =>
			          {
				          if (!IsInFocusOnLastOffender)
				          {
					          _attackerDieDisposable.Dispose();
					          _lastAttacker = null;
				          }
			          });
		}

		/// <summary>
		/// Accepts only an attacker behind the owner (dot with forward below zero) that is on the
		/// side matching the sign of angle, or straight behind. Example: with the owner facing +z
		/// and the attacker at offset (2,0,-3), the forward dot is -3 and the right dot is 2, so
		/// angle must be positive.
		/// </summary>
		private bool CanMakeFocus(float angle)
		{
			if (_lastAttacker == null)
			{
				return false;
			}

			var delta = _lastAttacker.Transform.Position - _owner.Position;
			var forward = _owner.Transform.Rotation * Vector3.forward;
			float dot = Vector3.Dot(delta, forward);

			if (dot >= 0)
			{
				return false;
			}

			Vector3 left = _owner.Transform.Rotation * Vector3.right;
			dot = Vector3.Dot(delta, left);
			// Zero means straight behind, which either turn direction accepts.
			if (dot == 0)
			{
				return true;
			}

			if (angle < 0f && dot < 0)
			{
				return true;
			}

			if (angle > 0f && dot > 0)
			{
				return true;
			}

			return false;
		}

		private bool IsInFocusOnLastOffender
		{
			get; set;
		}

		private void StartFocusOnLastOffender()
		{
			Logger.Log("StartFocusOnLastOffender", false);

			IsInFocusOnLastOffender = true;
			_moved = false;

			// Runs until the 24-frame timer or a lost attacker calls StopFocusOnLastOffender.
			_focusOnLastOffenderUpdateDisposable = Observable.EveryUpdate()
			                                                 .Subscribe(_ =>
			                                                 {
				                                                 FocusOnLastOffenderUpdate();
			                                                 });
			_focusOnLastOffenderTimerDisposable = Observable.TimerFrame(24, FrameCountType.Update)
			                                                .Subscribe(_ =>
			                                                {
				                                                StopFocusOnLastOffender();
			                                                });
		}

		private void FocusOnLastOffenderUpdate()
		{
			if (_lastAttacker == null)
			{
				StopFocusOnLastOffender();
				return;
			}

			var pos = _lastAttacker.Transform.Position;
			// Levelling the target's height keeps the turn to yaw only.
			pos.y = _owner.Transform.Position.y;

			var lastOffenderDirection = Quaternion.LookRotation(pos - _owner.Transform.Position);
			// The step is deltaTime times the configured speed; at 60 fps and speed 6, each frame
			// covers about a tenth of the remaining angle.
			_owner.Transform.Rotation = Quaternion.Lerp(_owner.Transform.Rotation,
				                                        lastOffenderDirection,
				                                        Time.deltaTime * _focusOnLastOffenderSpeed);
		}

		private void StopFocusOnLastOffender()
		{
			// Clearing the attacker here means a new hit is needed before focus can start again.
			_lastAttacker = null;
			_attackerDieDisposable.Dispose();
			_focusOnLastOffenderUpdateDisposable.Dispose();
			_focusOnLastOffenderTimerDisposable.Dispose();
			IsInFocusOnLastOffender = false;
			Finish.OnNext(_owner.Transform.Rotation);
		}

		/// <summary>
		/// Uses the same side rule as CanMakeFocus, but first rejects targets beyond attack range.
		/// The forward test allows an unnormalized dot up to 0.3, so targets slightly in front can
		/// still pass.
		/// </summary>
		private bool CanFosucOnNearestTarget(IAimable target, float angle)
		{
			var delta = target.Position - _owner.Transform.Position;
			var sqrMagnitude = delta.sqrMagnitude;

			if (sqrMagnitude > _attackDistanceSqr)
			{
				return false;
			}

			var forward = _owner.Transform.Rotation * Vector3.forward;
			float dot = Vector3.Dot(delta, forward);

			bool direction = dot < 0.3f;

			if (!direction)
			{
				return direction;
			}

			Vector3 right = _owner.Transform.Rotation * Vector3.right;
			dot = Vector3.Dot(delta, right);

			if (dot == 0)
			{
				return true;
			}

			if (angle < 0f && dot < 0)
			{
				return true;
			}

			if (angle > 0f && dot > 0)
			{
				return true;
			}

			return false;
		}

		private bool IsInAutoLockOnTarget
		{
			get; set;
		}

		/// <summary>
		/// The target is captured by the update closure and followed until the 18-frame timer ends
		/// the lock.
		/// </summary>
		private void StartAutoLockOnTarget(IAimable target)
		{
			IsInAutoLockOnTarget = true;
			_moved = false;

			_autoLockOnTargetUpdateDisposable = Observable.EveryUpdate()
			                                              .Subscribe(_ =>
			                                              {
				                                              AutoLockOnTargetUpdate(target);
			                                              });

			_autoLockOnTargetTimerDisposable = Observable.TimerFrame(18, FrameCountType.Update)
			                                             .Subscribe(_ =>
			                                             {
				                                             StopAutoLockOnTarget();
			                                             });
		}

		private void AutoLockOnTargetUpdate(IAimable target)
		{
			var pos = target.Transform.Position;
			pos.y = _owner.Transform.Position.y;

			var nearestTargetDirection = Quaternion.LookRotation(pos - _owner.Transform.Position);
			// The rate is fixed at 15, so at 60 fps each frame covers a quarter of the remaining
			// angle.
			_owner.Transform.Rotation = Quaternion.Lerp(_owner.Transform.Rotation,
				                                        nearestTargetDirection,
				                                        Time.deltaTime * 15f);
		}

		private void StopAutoLockOnTarget()
		{
			_autoLockOnTargetUpdateDisposable.Dispose();
			_autoLockOnTargetTimerDisposable.Dispose();
			IsInAutoLockOnTarget = false;
			Finish.OnNext(_owner.Transform.Rotation);
		}

		/// <summary>
		/// True only while enabled and one of the two modes is running.
		/// </summary>
		public bool Activate => Enabled && (IsInAutoLockOnTarget || IsInFocusOnLastOffender);

		/// <summary>
		/// Both stops run and each one publishes Finish, so a single call emits it twice, even when
		/// no mode was active.
		/// </summary>
		public void Stop()
		{
			if (!_assistON)
			{
				return;
			}

			StopFocusOnLastOffender();
			StopAutoLockOnTarget();
		}

		private void SwitchOff()
		{
			// Stop runs before _assistON is cleared, because Stop returns early once the assist is
			// off.
			Stop();

			_attackDistanceSqr = 0f;
			_focusOnLastOffenderSpeed = 0f;

			Enabled = false;

			if (_owner != null)
			{
				_owner.OnDamaged -= owner_OnDamaged;
			}

			_stopAssistOnDeadListener.Dispose();
			_focusOnLastOffenderListener.Dispose();
			_focusOnNearestTargetListener.Dispose();

			_assistON = false;
		}

		/// <summary>
		/// Detaches the damage and input handlers.
		/// </summary>
		public void Destroy()
		{
			if (_owner != null)
			{
				_owner.OnDamaged -= owner_OnDamaged;
			}
			_inputController.InputInfoUpdated -= inputController_InputInfoUpdated;
		}
	}
}
