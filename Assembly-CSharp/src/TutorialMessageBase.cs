/*
 * Declares an empty MessageBase subclass that adds no fields or behaviour.
 */
using UnityEngine;
using UnityClient.Messaging;

public class TutorialMessageBase : MessageBase 
{

}
