/*
 * Shows or hides a group of skinned mesh renderers together by setting each one's enabled flag.
 */
using System.Collections.Generic;

using UnityEngine;

public class HeroSkinnedMeshRenderer : MonoBehaviour
{
	[SerializeField]
	private List<SkinnedMeshRenderer> renderers;

	public void SetEnabled(bool isEnabled)
	{
		foreach (SkinnedMeshRenderer renderer in renderers)
		{
			renderer.enabled = isEnabled;
		}
	}
}
