/*
 * Maps a character class to its idle hero view: each IIdleHeroView binding carries a condition on
 * _characterClass.Id, from 1 to 9. The conditions read the field when IIdleHeroView is resolved,
 * not when Load runs, so SetCharacterClass must be called before resolution. For example, an Id of
 * 3 makes only the IdleMageView condition true, while an Id outside 1 to 9 matches no binding and
 * the request fails.
 */
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Heroes.Idle.Views;
using Ninject.Modules;
using UnityClient.Heroes;

public class IdleHeroModule : NinjectModule
{
    private CharacterClass _characterClass;

    public IdleHeroModule()
    { }

    public void SetCharacterClass(CharacterClass characterClass)
    {
        // May be called again later; the lambdas read this field on every resolution, so the next
        // request uses the new class.
        _characterClass = characterClass;
    }

    public override void Load()
    {
        Bind<IIdleHeroView>().To<IdleKnightView>()
            .When(c => _characterClass.Id == 1);
        Bind<IIdleHeroView>().To<IdleArcherView>()
            .When(c => _characterClass.Id == 2);
        Bind<IIdleHeroView>().To<IdleMageView>()
            .When(c => _characterClass.Id == 3);
        Bind<IIdleHeroView>().To<IdleNecromancerView>()
            .When(c => _characterClass.Id == 4);
        Bind<IIdleHeroView>().To<IdleRogueView>()
            .When(c => _characterClass.Id == 5);
        Bind<IIdleHeroView>().To<IdlePriestView>()
            .When(c => _characterClass.Id == 6);
        Bind<IIdleHeroView>().To<IdleMonkView>()
            .When(c => _characterClass.Id == 7);
        Bind<IIdleHeroView>().To<IdleHunterView>()
            .When(c => _characterClass.Id == 8);
        Bind<IIdleHeroView>().To<IdlePaladinView>()
            .When(c => _characterClass.Id == 9);
    }
}
