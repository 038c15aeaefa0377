/*
 * Inspector-filled tables that map each assistant type and each backlight type to a prefab.
 * AssistantHelper asks them for a prefab whenever it creates an assistant or backlight.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityClient.TutorialSystem.Tutorial;

namespace UnityClient.TutorialSystem.Tutorial
{
	[System.Serializable]
	public class AssistantPrefabHelper
	{
		public AssistantPrefabType Type;
		public GameObject Prefab;
	}

	[System.Serializable]
	public class BacklightPrefabHelper
	{
		public BacklightPrefabType Type;
		public GameObject Prefab;
	}
}

public class AssistantDataBase : MonoBehaviour
{
	[SerializeField]
	private List<AssistantPrefabHelper> _assistantPrefab;
	[SerializeField]
	private List<BacklightPrefabHelper> _backlightPrefabs;

	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

	public GameObject GetAssistantPrefab(AssistantPrefabType assistantType) {
		// Linear scan that returns the first entry with the matching type, so later duplicates are
		// never reached. It returns null when no entry matches.
		for(var i = 0; i < _assistantPrefab.Count; i++) {
			if(_assistantPrefab[i].Type == assistantType) {
				return _assistantPrefab[i].Prefab;
			}
		}

		return null;
	}

	public GameObject GetBacklightPrefab(BacklightPrefabType backlightType) {
		// Same first-match rule for backlights; null when the type has no entry.
		for(var i = 0; i < _backlightPrefabs.Count; i++) {
			if(_backlightPrefabs[i].Type == backlightType) {
				return _backlightPrefabs[i].Prefab;
			}
		}
		
		return null;
	}
}
