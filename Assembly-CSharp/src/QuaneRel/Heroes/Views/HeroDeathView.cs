/*
 * Drives the dummy's Die animator bool, which is set on death and cleared on respawn. On respawn
 * the dummy is also moved to the respawn point, with position and rotation converted to Unity
 * types.
 */
using QuaneRel.InGame;
using SlimMath;
using SlimMathExtensions;
using UniRx;
using UnityEngine;

namespace QuaneRel.Heroes.Views
{
	public class HeroDeathView : BasicHeroView
	{
		public HeroDeathView()
		{
		}

		public void ShowRespawn(TransformData respawnPoint)
		{
			_dummy.Animator.SetBool("Die", false);

			_dummy.Transform.Position = respawnPoint.Position.ToUnityVector3();
			_dummy.Transform.Rotation = respawnPoint.Rotation.ToUnityQuaternion();
		}

		public void ShowDeath()
		{
			_dummy.Animator.SetBool("Die", true);
		}
	}
}
