/*
 * Test behaviour that counts frames and, once the count passes 100, sets a new Hero's Hp to a
 * random value from 0 to 999 and resets the count.
 */
using UnityClient.Heroes.Models;
using Ninject.Parameters;
using UnityEngine;

public class TestAnchorsBillboardInfo : MonoBehaviour
{
    public Transform target;
    private Hero _hero;

    void Awake() {
        var kernel = UnityInjector.Get();
        _hero = new Hero(2, 2);
    }

    private float t;

    void Update()
    {
        t++;

        if (t > 100) {
            // The integer overload of Random.Range excludes the maximum, so 1000 is never
            // produced.
            var newHP = Random.Range(0, 1000);
            _hero.Hp.Value = newHP;

            t = 0;
        }
    }
}
