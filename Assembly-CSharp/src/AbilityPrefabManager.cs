/*
 * Pools ability effect objects by name. Start makes Size copies of each prefab, parents them to
 * this object, names them after the matching AbilityNames entry, and files them under that name.
 * PlayAbility takes a copy, places it under a parent or at a world position and rotation, and
 * sends it Play. The copy's AbilityFinisher later calls AbilityAnimationFinished to queue it
 * again. Awake sets Instance so other scripts reach this manager.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AbilityPrefabManager : MonoBehaviour {
    public static AbilityPrefabManager Instance;
    public GameObject[] AbilitiyPrefabs;
    /// <summary>
    /// Matches AbilitiyPrefabs index for index; each name is a pool key and the name of its copies.
    /// </summary>
    public string[] AbilityNames;
    /// <summary>
    /// Copies made per prefab at Start; three prefabs with Size 5 give 15 objects.
    /// </summary>
    public int Size = 5;

    Queue<GameObject> abilitiesGameObjects;
    Dictionary<string, Queue<GameObject>> abilitiesPool;

    void Awake() {
        Instance = this;
    }
    // Use this for initialization
    void Start() {

        // Pools are built only when both arrays are non-empty and equal in length.
        if (AbilitiyPrefabs != null && AbilityNames != null && AbilitiyPrefabs.Length != 0 && AbilityNames.Length != 0
            && AbilitiyPrefabs.Length == AbilityNames.Length) {
            abilitiesPool = new Dictionary<string, Queue<GameObject>>();
            for (int i = 0; i < AbilitiyPrefabs.Length; i++) {
                abilitiesGameObjects = new Queue<GameObject>();
                for (int j = 0; j < Size; j++) {
                    GameObject spawnedAnimation = Instantiate(AbilitiyPrefabs[i]);
                    spawnedAnimation.transform.parent = transform;
                    spawnedAnimation.name = AbilityNames[i];
                    abilitiesGameObjects.Enqueue(spawnedAnimation);
                }
                abilitiesPool.Add(AbilityNames[i], abilitiesGameObjects);
            }
        } else {
            Debug.LogError("!!! Abilities list is incorrect !!!");
        }
    }

    public void PlayAbility(string abilityName, Transform parent) {
        if (abilitiesPool.ContainsKey(abilityName)) {
            // Takes a pooled copy, or spawns another one when all copies of this ability are in use.
            GameObject ability = TakeFromPool(abilityName);
            ability.transform.parent = parent;
            ability.transform.localPosition = Vector3.zero;
            ability.SendMessage("Play");
        } else {
            Debug.Log("Tryed to get incorrect ability. CHECK NAMES");
        }
    }

    public void PlayAbility(string abilityName, Vector3 position, Vector3 rotation) {
        if (abilitiesPool.ContainsKey(abilityName)) {
            GameObject ability = TakeFromPool(abilityName);
            ability.transform.position = position;
            ability.transform.localEulerAngles = rotation;
            ability.SendMessage("Play");
        } else {
            Debug.Log("Tryed to get incorrect ability. CHECK Ability name");
        }
    }

    public void AbilityAnimationFinished(string abilityName, GameObject Ability) {
        // Reparenting to the manager stops the copy following its last parent; abilityName must be
        // a pool key or the indexer throws KeyNotFoundException.
        Ability.transform.parent = transform;
        Queue<GameObject> pool = abilitiesPool[abilityName];
        pool.Enqueue(Ability);
        abilitiesPool[abilityName] = pool;
    }

    GameObject TakeFromPool(string abilityName) {
        Queue<GameObject> pool = abilitiesPool[abilityName];
        if (pool.Count > 0) {
            return pool.Dequeue();
        }
        // With the queue empty, a new copy comes from the prefab at the name's index and joins the
        // pool once it finishes, so the pool grows.
        GameObject spawnedAnimation = Instantiate(AbilitiyPrefabs[System.Array.IndexOf(AbilityNames, abilityName)]);
        spawnedAnimation.transform.parent = transform;
        spawnedAnimation.name = abilityName;
        return spawnedAnimation;
    }

    void OnDestroy() {
        Instance = null;
    }
}
