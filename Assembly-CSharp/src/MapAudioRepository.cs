/*
 * An audio repository that also stores a map type, which is hidden from the inspector.
 */
using UnityEngine;

[System.Serializable]
public class MapAudioRepository : AudioRepository {


	[HideInInspector]
	public string mapType;


}
