/*
 * Converts UI and world targets to screen or world positions and finds a camera by tag. For a
 * RectTransform, the rect's center is used instead of the pivot, so an off-center pivot does not
 * shift the result.
 */
using UnityEngine;

namespace UnityClient.TutorialSystem.Tutorial
{
	public static class TutorialHelpers
	{
		public static Vector3 GetUIPositionOfObjectUI(RectTransform uiTarget)
		{
			// Returns a world-space point, not a screen point.
			return uiTarget.TransformPoint(uiTarget.rect.center);
		}

		public static Vector3 GetUIPositionOfScreenObjectUI(Transform realWorldTarget, Camera camera)
		{
			Vector3 tp = realWorldTarget.position;
			if (realWorldTarget is RectTransform)
			{
				RectTransform rect = realWorldTarget as RectTransform;
				tp =rect.TransformPoint(rect.rect.center);
			}

			Vector3 viewportPoint = camera.WorldToViewportPoint(tp);
			// The z of the result keeps the point's distance from the camera.
			return camera.ViewportToScreenPoint(viewportPoint);
		}

		public static Vector3 GetUIPositionOfReal(Transform realWorldTarget, Camera camera)
		{
			// Uses the transform's pivot position even for a RectTransform; the returned z is 0.
			Vector2 pos = RectTransformUtility.WorldToScreenPoint(camera, realWorldTarget.position);
			return new Vector3(pos.x, pos.y);
		}

		public static Camera FindCamera(string tag)
		{
			if (string.IsNullOrEmpty(tag))
			{
				// A null or empty tag falls back to Camera.main, and an unmatched tag returns
				// null. FindObjectsOfType only sees active cameras.
				return Camera.main;
			}

			Camera[] allCameras = UnityEngine.Object.FindObjectsOfType<Camera>();
			for (int i = 0; i < allCameras.Length; i++)
			{
				if (allCameras[i].CompareTag(tag))
				{
					return allCameras[i];
				}
			}

			return null;
		}
	}
}
