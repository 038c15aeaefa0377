/*
 * A Unity component that only holds two inspector-assigned arrays, one of game objects and one of
 * components.
 */
using UnityEngine;

public class CallbackContainer : MonoBehaviour
{
	public GameObject[] objects;
	public Component[] components;
}
