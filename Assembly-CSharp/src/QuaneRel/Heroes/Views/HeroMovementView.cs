/*
 * Passes movement speed and rotation angle to the dummy's animator floats. Reset sets both back to
 * zero, but only when the animator is valid.
 */
using SimpleLogger;
using UniRx;
using UnityEngine;
using Logger = SimpleLogger.Logger;

namespace QuaneRel.Heroes.Views
{
	public class HeroMovementView : BasicHeroView
	{
		public HeroMovementView()
		{
		}

		public void SetSpeed(float speed)
		{
			_dummy.Animator.SetFloat("Speed", speed);
		}

		public void SetRotation(float rotationAngle)
		{
			Logger.Log<HeroMovementView>("SetRotation, rotation = " + rotationAngle, false);
			_dummy.Animator.SetFloat("Rotation", rotationAngle);
		}

		public override void Reset()
		{
			if (!_dummy.Animator.IsValid)
			{
				return;
			}

			_dummy.Animator.SetFloat("Speed", 0);
			_dummy.Animator.SetFloat("Rotation", 0);
		}
	}
}
