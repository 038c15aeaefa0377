/*
 * Wraps a game object built from the resource path named in the constructor, which marks the
 * control area. It is placed with SetPosition and sized with SetRange.
 */
using UnityEngine;
using Uniject;


namespace UI.Match.Hud.Handlers
{
	public class ControlAreaCenter : TestableComponent
	{
		public ControlAreaCenter([Resource("GameEntities/CtaGame/ControlAreaCenter")] TestableGameObject obj) : base (obj)
		{
			
		}

		public void SetPosition(Vector3 position)
		{
			Obj.transform.Position = position;
		}

		/// <summary>
		/// Scales the first two children uniformly; range 5 gives a localScale of (5,5,5). It
		/// requires the object to have at least two children.
		/// </summary>
		public void SetRange(float range)
		{
			var triggerTransform = Obj.transform.ToUnityTransform ();
			triggerTransform.GetChild (0).localScale = Vector3.one * range;
			triggerTransform.GetChild (1).localScale = Vector3.one * range;
		}
	}
}
