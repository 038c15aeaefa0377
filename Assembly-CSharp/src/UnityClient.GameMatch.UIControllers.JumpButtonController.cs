/*
 * Parameterless void delegate for a jump action.
 */
using UnityEngine;
using UnityClient;

public delegate void JumpDelegate();
