/*
 * The kind of interactable UI element: an image or a button.
 */
namespace UnityClient.UI
{
	public enum InteractableType
	{
		Image,
		Button
	}
}
