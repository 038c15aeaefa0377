/*
 * Wraps the match hero camera object loaded from the Cameras/MatchHeroCamera resource and drives
 * the RPGCamera on its first child. ConfigureCameraByHero sets that camera up for a hero, and
 * SetParent attaches the rig under a given transform at the initial local pose.
 */
using QuaneRel.InGame;
using QuaneRel.Utils;
using SlimMathExtensions;
using Uniject;
using UnityClient.Heroes.Models;
using UnityEngine;

namespace QuaneRel.Heroes.Cameras
{
	public class BattleLocalHeroCamera : TestableComponent
	{
		private readonly TransformData _initialTransfomData;
		private readonly RPGCamera _rpgCamera;

		public BattleLocalHeroCamera ([Resource ("Cameras/MatchHeroCamera")] TestableGameObject obj, TransformData initialTransfomData) : base (obj)
		{
			_initialTransfomData = initialTransfomData;
			Debug.LogError ("BattleLocalHeroCamera -> transform name = " + obj.transform.ToUnityTransform ().name);
			_rpgCamera = obj.transform.ToUnityTransform ().GetChild (0).GetComponent <RPGCamera> ();
		}

		public void ConfigureCameraByHero (Hero hero)
		{
			// Non-melee heroes get an offset pivot, set before Initialize so it is already in
			// place when the camera initializes.
			if (!hero.Melee) {
				_rpgCamera.CameraPivotLocalPosition = new Vector3 (0.45f, 0.7f, 0f);
			}
			_rpgCamera.Initialize (hero);
		}

		public void SetParent (ITransform parent)
		{
			Obj.transform.Parent = parent;
			Obj.transform.LocalPosition = _initialTransfomData.Position.ToUnityVector3 ();
			Obj.transform.LocalRotation = _initialTransfomData.Rotation.ToUnityQuaternion ();
			Obj.transform.localScale = Vector3.one;
		}
	}
}
