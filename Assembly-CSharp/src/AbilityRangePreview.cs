/*
 * Pooled range indicator that attaches its child particle systems to the owning hero, plays them
 * on Activate, and on release puts itself back under its first parent and stops them. Setting
 * Owner also sets Transformable, which decides where Activate attaches, and subscribes to the
 * owner's OnDestroyed so the preview releases itself when that hero is destroyed. Start caches the
 * particles, transform and original parent, so it must run before SetSize, Activate or
 * HandleRelease.
 */
using System;
using QuaneRel.Db.Model.AbilitySettings;
using UnityClient.Common;
using UnityClient.GameMatch.Abilities;
using UnityClient.Heroes.Models;
using UnityClient.PoolManager;
using UnityClient.Unsorted;
using UnityEngine;

public class AbilityRangePreview : MonoBehaviour, IPoolable, IDestoyable, IGameAbility
{
    private Transform _cachedTr;
    private ParticleSystem[] _particles;
    private Transform _orignParent;

#pragma warning disable 0067
    public event Action OnActivated;
    public event Action OnFinished;
    public event Action OnAvailable;
#pragma warning restore 0067

    private Hero _owner;

    public Hero Owner
    {
        get { return _owner; }
        set
        {
            _owner = value;
            if (_owner != null)
                _owner.OnDestroyed += owner_OnDestroyed;
            // Activate reads Transformable rather than Owner, so assigning Owner is what chooses
            // the attach point.
            Transformable = _owner;
        }
    }

    public Hero Target { get; set; }
    public ITransformable Transformable { get; set; }
    public int Id { get { return -1; } }

    public string EffectName { get { return name; } }

    private void Start()
    {
        _particles = GetComponentsInChildren<ParticleSystem>();
        _cachedTr = transform;
        _orignParent = _cachedTr.parent;
    }

    public void Configure(BasicAbilitySettings settings)
    {
    }

    public void SetSize(float size)
    {
        foreach (ParticleSystem particle in _particles)
        {
            particle.startSize = size;
        }
    }

    public void Activate()
    {
        _cachedTr.parent = Transformable.Transform.ToUnityTransform();
        // Sits 0.3 units above the owner's origin so the effect is not buried in the ground plane.
        _cachedTr.localPosition = Vector3.up * 0.3f;
        _cachedTr.localRotation = Quaternion.identity;

        foreach (ParticleSystem particle in _particles)
        {
            particle.Play();
        }
    }

    public void Destroy()
    {
    }

    public void HandleGet()
    {
    }

    private void owner_OnDestroyed()
    {
        HandleRelease();
    }

    public void HandleRelease()
    {
        _cachedTr.parent = _orignParent;
        _cachedTr.localPosition = Vector3.zero;
        // Unsubscribe before clearing Owner, because the setter would otherwise leave a handler on
        // the old hero; setting Owner to null also clears Transformable.
        if (Owner != null) Owner.OnDestroyed -= owner_OnDestroyed;
        Owner = null;

        foreach (ParticleSystem particle in _particles)
        {
            particle.Stop();
        }
    }
}
