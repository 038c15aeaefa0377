/*
 * Plays the configured UI click sound through the shared AudioManager on OnClick.
 */
using UnityEngine;

public class AudioUIClickHandler : MonoBehaviour
{
    [SerializeField]
    private MenuSound.UI clickType;

    public void OnClick()
    {
        AudioManager.Instance.PlayUISound(clickType);
    }
}
