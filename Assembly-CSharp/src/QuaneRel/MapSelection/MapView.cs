/*
 * Holds a map view's camera anchor, scene name, default flag and ordering index.
 */
using System;
using UnityEngine;
namespace QuaneRel.MapSelection {
public class MapView : MonoBehaviour {
public Transform CameraPositionPointer;
public string Scene;
public bool Default;
public int Index;
private void Awake()
{
}
}
}
