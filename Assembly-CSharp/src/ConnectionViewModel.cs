/*
 * An empty component with no fields or methods, so attaching it adds no behavior.
 */
using UnityEngine;
using QuaneRel.Client;
using QuaneRel.Shared;
using UnityClient;

public class ConnectionViewModel : MonoBehaviour {
    
}
