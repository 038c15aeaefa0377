/*
 * Holds the two icon images and the text of one notice row.
 */
using UnityEngine;
using UnityEngine.UI;

public class AttackCallbackContainer : MonoBehaviour {
    public Image LeftSprite;
    public Text Text;
    public Image RightSprite;
}
