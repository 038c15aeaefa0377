/*
 * Calls NotifyLoadLevel on LevelLoaderListener as soon as this component awakes.
 */
using UnityEngine;

public class LevelLoaderNotificator : MonoBehaviour {

	private void Awake(){
		LevelLoaderListener.Instance.NotifyLoadLevel();
	}
}
