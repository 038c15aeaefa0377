/*
 * On Awake, has MainEntryPoint load the menu with this blur effect.
 */
using UnityEngine;

public class MenuUILoader : MonoBehaviour
{
	public BlurEffect BlurCameraEffect;
	void Awake()
    {
		MainEntryPoint.Instance.LoadMenu(BlurCameraEffect);
    }
}
