/*
 * On start, hides the assigned map water, spawns a copy of the water prefab, then loads the Match
 * scene additively.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

public class MatchStarter : MonoBehaviour
{
	public GameObject WaterTrOnMap = null;
	public GameObject WaterObj = null;

	void Start()
	{
		if (WaterTrOnMap != null)
		{
			WaterTrOnMap.SetActive(false);
		}

		if (WaterObj != null)
		{
			Instantiate(WaterObj);
		}

		AsyncOperation operation = SceneManager.LoadSceneAsync("Match", LoadSceneMode.Additive);
	}
}
