/*
 * Empty component: Start and Update do nothing.
 */
using UnityEngine;

public class TermsManager : MonoBehaviour {

	void Start () 
	{
	
	}
	
	void Update () {
	
	}
}
