/*
 * Does the same class-to-view mapping from a plain integer id: each IIdleHeroView binding is
 * conditional on _classId being one of 1 through 9, checked at resolution time.
 */
using QuaneRel.Heroes.Idle.Views;
using Ninject.Modules;
using UnityClient.Heroes;

public class IdleHeroViewModule : NinjectModule
{
    /// <summary>
    /// Starts at 0, which matches no binding, so SetClassId must be called with 1 to 9 before
    /// IIdleHeroView is resolved.
    /// </summary>
    private int _classId;

    public IdleHeroViewModule()
    { }

    public void SetClassId(int classId)
    {
        _classId = classId;
    }

    public override void Load()
    {
        // Only one condition can be true for a given id, so Ninject finds a single binding; a
        // _classId of 8, for example, selects IdleHunterView.
        Bind<IIdleHeroView>().To<IdleKnightView>()
            .When(c => _classId == 1);
        Bind<IIdleHeroView>().To<IdleArcherView>()
            .When(c => _classId == 2);
        Bind<IIdleHeroView>().To<IdleMageView>()
            .When(c => _classId == 3);
        Bind<IIdleHeroView>().To<IdleNecromancerView>()
            .When(c => _classId == 4);
        Bind<IIdleHeroView>().To<IdleRogueView>()
            .When(c => _classId == 5);
        Bind<IIdleHeroView>().To<IdlePriestView>()
            .When(c => _classId == 6);
        Bind<IIdleHeroView>().To<IdleMonkView>()
            .When(c => _classId == 7);
        Bind<IIdleHeroView>().To<IdleHunterView>()
            .When(c => _classId == 8);
        Bind<IIdleHeroView>().To<IdlePaladinView>()
            .When(c => _classId == 9);
    }
}
