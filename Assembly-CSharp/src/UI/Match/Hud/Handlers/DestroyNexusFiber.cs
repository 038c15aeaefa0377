/*
 * A separate ExecutionFiber type, built on a TestableGameObject, that DestroyNexusHandler receives
 * by injection to run delayed tasks.
 */
namespace UI.Match.Hud.Handlers
{
    using UnityClient.Common;
    using Uniject;

    public class DestroyNexusFiber : ExecutionFiber
    {
        public DestroyNexusFiber(TestableGameObject obj) : base(obj) { }
    }
}
