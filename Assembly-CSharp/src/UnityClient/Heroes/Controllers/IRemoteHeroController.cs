/*
 * Controller for a remote hero. It has an info billboard, is told the local hero, applies in-game
 * settings and can destroy its aim managers.
 */
using Ninject;
using UnityClient.Heroes.Models;
using UnityClient.Unsorted;

namespace UnityClient.Heroes.Controllers
{
    public interface IRemoteHeroController : IHitReceiver, IHeroController, IInitializable, IDestoyable
    {
        IRemoteHeroInfoBillboard InfoBillboard { get; }

        void DestroyAimManagers();
        void SetLocalHero(Hero localHero);
        void ApplyIngameSettings();
    }
}
