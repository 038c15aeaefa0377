/*
 * Registers the match text-callback types with Ninject. The shared transform container comes from
 * its static instance, the two pools are built fresh for each request, and the callback classes
 * are singletons. TextCallbackQueue is bound six times. Each binding applies only when the
 * consumer's type is exactly the named class, so subclasses get none of them. Each binding
 * supplies that consumer's start position, end position and CallbackType as named constructor
 * arguments, so the queue a callback receives depends only on which class asks for it.
 */
using UnityEngine;
using Ninject.Modules;
using Match.TextCallbacks.Attack;
using Match.TextCallbacks.Loot;


namespace Match.TextCallbacks
{
    class CallbackModule : NinjectModule
    {
        public CallbackModule ()
        {
            
        }
        
        public override void Load()
        {
            // ToMethod returns the existing CallbackTransformContainer.Instance on every resolve
            // instead of letting Ninject construct one.
            Bind<CallbackTransformContainer>().ToMethod(c =>
                                                        CallbackTransformContainer.Instance);
            // No scope is given, so every request for a pool creates a new one.
            Bind<TextCallbackPool>().ToSelf();
            Bind<LootPickupPool>().ToSelf();

            // This is the only Move queue: text starts at (0,170,0) and ends at (0,240,0), which
            // is 70 units higher on y. The other queues use Freeze and pass Vector3.zero as the
            // end position.
            Bind<TextCallbackQueue>().ToSelf().WhenInjectedExactlyInto<AttackCallback>()
                .WithConstructorArgument("initialPosition", new Vector3(0, 170, 0))
                .WithConstructorArgument("endPosition", new Vector3(0, 240, 0))
                .WithConstructorArgument("type", TextCallbackQueue.CallbackType.Move);
            
            Bind<TextCallbackQueue>().ToSelf().WhenInjectedExactlyInto<LootPickupCallback>()
                .WithConstructorArgument("initialPosition", Vector3.zero)
                .WithConstructorArgument("endPosition", Vector3.zero)
                .WithConstructorArgument("type", TextCallbackQueue.CallbackType.Freeze);

            Bind<TextCallbackQueue>().ToSelf().WhenInjectedExactlyInto<HitAmountCallback>()
                .WithConstructorArgument("initialPosition", new Vector3(442, 133, 0))
                .WithConstructorArgument("endPosition", Vector3.zero)
                .WithConstructorArgument("type", TextCallbackQueue.CallbackType.Freeze);

            Bind<TextCallbackQueue>().ToSelf().WhenInjectedExactlyInto<CommonCallback>()
                .WithConstructorArgument("initialPosition", new Vector3(0, 200, 0))
                .WithConstructorArgument("endPosition", Vector3.zero)
                .WithConstructorArgument("type", TextCallbackQueue.CallbackType.Freeze);

            Bind<TextCallbackQueue>().ToSelf().WhenInjectedExactlyInto<MissTargetCallback>()
                .WithConstructorArgument("initialPosition", new Vector3(290, 110, 0))
                .WithConstructorArgument("endPosition", Vector3.zero)
                .WithConstructorArgument("type", TextCallbackQueue.CallbackType.Freeze);

            Bind<TextCallbackQueue>().ToSelf().WhenInjectedExactlyInto<NoTargetCallback>()
                .WithConstructorArgument("initialPosition", new Vector3(290, 110, 0))
                .WithConstructorArgument("endPosition", Vector3.zero)
                .WithConstructorArgument("type", TextCallbackQueue.CallbackType.Freeze);


            // InSingletonScope makes every request for a callback return the same object, so
            // whatever was injected into a callback when it was created is shared by all its
            // consumers.
            Bind<AttackCallback>().ToSelf().InSingletonScope();
            Bind<LootPickupCallback>().ToSelf().InSingletonScope();
            Bind<HitAmountCallback>().ToSelf().InSingletonScope();
            Bind<MissTargetCallback>().ToSelf().InSingletonScope();
            Bind<DodgeCallback>().ToSelf().InSingletonScope();
            Bind<CommonCallback>().ToSelf().InSingletonScope();
            Bind<NoTargetCallback>().ToSelf().InSingletonScope();
        }
    }
}
