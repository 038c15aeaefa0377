/*
 * Wraps a testable game object for a demo hero, keeping the hero selector, naming the object and
 * placing it at the given position on construction.
 */
using System;
using UnityEngine;
using Uniject;
using QuaneRel.Heroes.Dummies;

public class DemoHeroController : TestableComponent{
    public event Action OnHeroTouched;

    private readonly HeroSelectorContext _heroSelector;

    public DemoHeroController(TestableGameObject obj, HeroSelectorContext heroSelector, Vector3 position) : base(obj){
        _heroSelector = heroSelector;

        obj.name = "Demo hero controller";
        obj.transform.Position = position;
    }
}
