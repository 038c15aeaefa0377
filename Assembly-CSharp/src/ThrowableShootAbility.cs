/*
 * Adds no members of its own; all of its behaviour comes from ThrowableObject.
 */
using UnityEngine;
using UniRx;
using QuaneRel.Db.Model.AbilitySettings;
using QuaneRel.Heroes.Abilities;
using QuaneRel.Heroes;
using UnityClient.AbilitySystem;
using QuaneRel.Heroes.Shoot;

public class ThrowableShootAbility : ThrowableObject { }
