/*
 * Flies a projectile in a straight line, one step per physics update, from a point set relative to
 * its owner to a stop point found by raycast. Movement starts only in Configure, which places the
 * object, fixes direction, velocity and stop point, then subscribes the step. Reaching or passing
 * the stop point snaps the object there and calls Dispose, which sends ExecuteDisposing to the
 * object and ends the subscription.
 */
using System;
using QuaneRel.Heroes.Dummies;
using UniRx;
using UnityEngine;
using Uniject;
using Uniject.Impl;

namespace Effects{
	public class TalentProjectileEffect : TestableComponent, IDisposable{
		private readonly CompositeDisposable _disposable;
		private readonly UnitySphereCollider _collider;
		private readonly ITransform _transform;
		private readonly HeroDummy _owner;

		private Vector3 _vector;
		private Vector3 _velocity;
		private IDisposable _movementDisposable;
		private Vector3 _target;

		public TalentProjectileEffect(HeroDummy owner, GameObject obj) : base(new UnityGameObject(obj)){
			_owner = owner;
			_movementDisposable = Disposable.Empty;

			_transform = new UnityTransform(obj);
			_disposable = new CompositeDisposable();
		}

		public void Configure(Vector3 offset, Vector3 target, float speed)
		{
			ConfigureTransform(offset);

			// The target is raised by the launch offset's height, and normalizing the direction
			// makes speed alone set the velocity's length.
			target.y += offset.y;
			_vector = target - _transform.Position;
			_vector.Normalize();

			_velocity = _vector * speed;
			DetectTarget();

			_movementDisposable = Observable.EveryFixedUpdate().Subscribe(UpdateMovement);
		}

		private void DetectTarget()
		{
			RaycastHit raycastHit;
			// The ray has no length limit. A CharacterController other than the owner's re-aims at
			// its bounds center; any other hit keeps the hit point.
			if (Physics.Raycast(_transform.Position, _vector, out raycastHit))
			{
				_target = raycastHit.point;

				if (raycastHit.collider.GetComponent<CharacterController>() == null)
				{
					return;
				}

				if (raycastHit.collider.gameObject != _owner.UnityObject)
				{
					_target = raycastHit.collider.bounds.center;
					_vector = _target - _transform.Position;
				}
			}
			else
			{
				// With nothing hit, the stop point is 100 units from the start along the flight direction.
				_target = _transform.Position + _vector * 100;
			}
		}

		private void ConfigureTransform(Vector3 offset)
		{
			_transform.Position = _owner.Transform.ToUnityTransform().TransformPoint(offset);
			_transform.Rotation = _owner.Transform.Rotation;
			_transform.localScale = Vector3.one;
		}

		private void UpdateMovement(long time)
		{
			var shift = _velocity * Time.fixedDeltaTime;
			_transform.Position += shift;

			// Example: speed 10 and fixed step 0.02 give a shift of 0.2; 0.8 short of the stop
			// point the flight continues, 0.15 short (0.0225 under 0.04) it snaps.
			var remainning = _transform.Position - _target;

			// Если даже пуля пролетит больше не вернется обратно, то мы не меняем позиции и выходим из метода
			if (remainning.sqrMagnitude > shift.sqrMagnitude && Vector3.Dot(_vector, remainning) < 0)
				return;

            _target.y = _transform.Position.y;
			_transform.Position = _target;
			Dispose();
		}

		public void Dispose(){
			var transform = _transform.ToUnityTransform();
			if (transform != null){
#pragma warning disable 618
				transform.SendMessage("ExecuteDisposing");
#pragma warning restore 618
			}

			_movementDisposable.Dispose();
			_disposable.Dispose();
		}
	}
}
