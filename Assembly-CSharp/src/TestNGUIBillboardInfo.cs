/*
 * Binds NGUIBillboard in the UnityInjector kernel, resolves one with playerName and target
 * arguments and attaches a new Hero to it. Update then sets a random Hp from 0 to 999 every 101
 * frames so the billboard reacts.
 */
using UnityClient.Heroes.Models;
using Ninject.Parameters;
using UnityEngine;

public class TestNGUIBillboardInfo : MonoBehaviour
{
    public Transform target;
    private Hero _hero;

    void Awake() {
        var kernel = UnityInjector.Get();

        kernel.Bind<NGUIBillboard>().ToSelf();
        // Ninject matches ConstructorArgument by parameter name, so these strings must equal
        // NGUIBillboard's constructor parameter names.
        var nguiInfo = kernel.Get<NGUIBillboard>(new ConstructorArgument("playerName", "Nazgul"),
                                                 new ConstructorArgument("target", target));

        _hero = new Hero(2, 2);
        nguiInfo.SetHero(_hero);
    }

    private float t;

    void Update()
    {
        t++;

        if (t > 100) {
            var newHP = Random.Range(0, 1000);
            _hero.Hp.Value = newHP;

            t = 0;
        }
    }
}
