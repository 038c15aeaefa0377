/*
 * Keeps each object carrying it alive across scene loads and tracks it statically, so
 * DestroyNonDestroyable can destroy them all and reset the list.
 */
using System.Collections.Generic;
using UnityEngine;

public class DoNotDestroyThis : MonoBehaviour {
    private static List<GameObject> _objects = new List<GameObject>(); 
    
	void Awake()
    {
        DontDestroyOnLoad(gameObject);
        _objects.Add(gameObject);
	}

    public static void DestroyNonDestroyable()
    {
        foreach (var o in _objects)
        {
            DestroyImmediate(o);
        }
        _objects.Clear();
    }
}
