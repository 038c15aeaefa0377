/*
 * A pooled visual effect that plays its child particle systems when taken from the pool. On
 * release it stops them and goes back to the parent and world position it had at Awake.
 * CalcPosition re-parents it under the first child of a hero's transform, applying the serialized
 * local offset and Euler rotation.
 */
using Uniject;
using UnityClient;
using UnityClient.PoolManager;
using UnityEngine;

public class AmuletView : MonoBehaviour, IPoolable
{
    [SerializeField]
    private Vector3 _relatedPosition;
    [SerializeField]
    private Vector3 _relatedRotation;

    private Vector3 _orignPosition;
    private Transform _transform;
    private Transform _orignTransform;
    private ParticleSystem[] _particles;

    private void Awake()
    {
        _transform = transform;
        _orignTransform = _transform.parent;
        _orignPosition = _transform.position;

        _particles = GetComponentsInChildren<ParticleSystem>();
    }

    public void HandleGet()
    {
        foreach (ParticleSystem ps in _particles)
            ps.Play();
    }

    public void HandleRelease()
    {
        foreach (ParticleSystem ps in _particles)
            ps.Stop();
        _transform.parent = _orignTransform;
        _transform.position = _orignPosition;
    }

    public void CalcPosition(ITransform heroTr)
    {
        // GetChild(0) throws if the hero's transform has no children, so the hero hierarchy needs
        // at least one.
        _transform.parent = heroTr.ToUnityTransform().GetChild(0);
        _transform.localPosition = _relatedPosition;
        _transform.localRotation = Quaternion.Euler(_relatedRotation);
    }
}
