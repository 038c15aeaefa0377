/*
 * Resizes a chat bubble's background and its layout block to fit the text, one frame after the
 * rect changes, with smaller padding and a lower minimum height for system messages.
 */
using UnityEngine;
using UnityEngine.UI;

public class ChatMessageSizeFitter : MonoBehaviour
{
    public Text Message;
    public RectTransform Back;
    public LayoutElement Block;
    public bool SystemMessage;

    private void OnRectTransformDimensionsChange()
    {
        if (Message.enabled)
        {
            StartCoroutine(Fit());
        }
    }

    private System.Collections.IEnumerator Fit()
    {
        yield return new WaitForEndOfFrame();
        // Width is the preferred text width clamped to 200..800, plus 40, so 1000 gives 840.
        // Height never drops below 40 for system messages or 60 for others.
        Back.sizeDelta = new Vector2(Mathf.Clamp(Message.preferredWidth, 200, 800) + 40, Mathf.Max(SystemMessage ? 40 : 60, Message.preferredHeight + (SystemMessage ? 22 : 37)));
        Block.minHeight = Block.preferredHeight = Message.preferredHeight + (SystemMessage ? 22 : 37);
    }
}
