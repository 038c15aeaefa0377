/*
 * Disposable manager for ability buttons, with a write-only owning Hero and counts of active and
 * passive abilities.
 */
using System;
using Ninject;
using UnityClient.Heroes.Models;
using UnityEngine;

public interface IAbilityButtonsManager : IDisposable
{
	Hero Owner { set; }

	int ActiveAbilityCount { get; }
	int PassiveAbilityCount { get; }
}
