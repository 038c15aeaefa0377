/*
 * Its OnClick handler only logs a fixed message at error level.
 */
using UnityEngine;

public class ConfirmStartGuildGame : MonoBehaviour {

    void OnClick()
    {
        Debug.LogError("onclick NetworkManager.Instance.Client.ConfirmGameStart(byte.MaxValue)");
    }
}
