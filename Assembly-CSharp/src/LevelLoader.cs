/*
 * Shows the loading screen with a random tip, turns off network updates and clears the badge and
 * sprite-sheet caches in Awake. It then starts a coroutine that waits for unused assets to unload,
 * forces a full garbage collection and loads the scene named by LevelForLoad.
 */
using QuaneRel.Client;
using QuaneRel.Utils;
using SimpleLogger;
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

public class LevelLoader : MonoBehaviour {

	public static string LevelForLoad = "Asia";

	private const int tipMin = 1;
	private const int tipMax = 39;
	
	private void Awake(){
		LoadingManager.singleton.Context.ConnectionPopup.CheckNetworkConnection = true;
		LoadingManager.singleton.Context.ConnectionPopup.CheckClientConnection = true;
		GC.Collect();
		LoadingManager.singleton.Show(null);
		LoadingManager.singleton.SetInfo(Language.Get("LOADING_INFO_LOADING_SCENE"));
		LoadingManager.singleton.SetProgress(0.1f, 0.3f, 5f);
        SimpleLogger.Logger.Log();
        NetworkManager.Instance.EnableUpdate = false;
		BadgeUtils.Instance.Clear();
        SpriteSheetRepository.Instance.Clear();
        StartCoroutine(LoadLevel());
		// The integer Random.Range excludes its upper bound, so the tip key is a number from 1 to
		// 38.
		LoadingManager.singleton.SetTips(Language.Get(UnityEngine.Random.Range(tipMin, tipMax).ToString()));
	}

	private IEnumerator LoadLevel(){
		AsyncOperation asynch = Resources.UnloadUnusedAssets();
		while (!asynch.isDone) {
			yield return null;
		}

		GC.Collect();
		// Runs after the unload finishes, so assets released by it can be reclaimed before the
		// next scene loads.
		GC.Collect(2, GCCollectionMode.Forced);
		GC.WaitForPendingFinalizers();

		SceneManager.LoadScene(LevelForLoad);
	}
}
