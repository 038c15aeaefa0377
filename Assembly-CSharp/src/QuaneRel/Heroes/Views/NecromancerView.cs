/*
 * Builds the necromancer's hero view from two injected resources. It parents the skull shoot point
 * under the hero object and exposes it as ShootPoint.
 */
using Uniject;
using UnityClient.Heroes.Views;


namespace QuaneRel.Heroes.Views
{
    public class NecromancerView : AbstractHeroView
    {
        public NecromancerView([Resource("GameEntities/Heroes/Necromancer")]TestableGameObject obj,
                               [Resource("GameEntities/ThrowableObjects/SkullShootPoint")]TestableGameObject skullShootPoint)
            :base(obj)
        {
            skullShootPoint.transform.Parent = obj.transform;
            ShootPoint = skullShootPoint.transform;
        }
    }
}
