/*
 * Turns interaction on or off for a found element. Buttons use Button.interactable; images use
 * Image.raycastTarget, which decides whether the image receives pointer raycasts. Any other type
 * changes nothing and is only logged.
 */
using UnityEngine;
using UnityEngine.UI;


namespace UnityClient.UI
{
    public static class InteractableHelpers
	{
		public static void SetInteractable(Transform target, InteractableType type, bool isInteractable)
		{
			switch (type)
			{
			
			case InteractableType.Button:
				Button button = target.GetComponent<Button>();
				button.interactable = isInteractable;
				break;
			case InteractableType.Image:
				Image targetImage = target.GetComponent<Image>();
				targetImage.raycastTarget = isInteractable;
				break;
			} 
			Debug.LogFormat("[SetElementInteractableAction] DoCommand - Interactable: {0}, IsInteractable: {1}, target: {2}", type, isInteractable, target);
		}
	}
}
