/*
 * ExecutionFiber bound to a TestableGameObject, adding nothing to its base.
 */
using Uniject;
using UnityClient.Common;

namespace UnityClient.Heroes.Views.Handlers
{
    public class ChargingFiber : ExecutionFiber
    {
        public ChargingFiber(TestableGameObject obj) : base(obj) { }
    }
}
