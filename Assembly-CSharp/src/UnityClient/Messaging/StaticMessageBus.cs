/*
 * Routes messages by their static type T through per-type static handler lists, so posting with T
 * as a base type reaches only subscribers of that base type. Interface subscribers are held
 * weakly, shielded from one another's exceptions and called first. Delegate subscribers are held
 * strongly on a static event and called after them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace UnityClient.Messaging
{
    internal class StaticMessageBus : IMessageBus, IMessageBusSafe, IMessageBusUnsafe, IMessageBusPoster{
        private static bool _isCreated;

        public StaticMessageBus()
        {
            // The flag is never reset, so a second construction throws for the rest of the
            // process, even after the first instance is gone.
            if (_isCreated)
                throw new InvalidOperationException("Cann't create second instance of the StaticMessageBus");
            _isCreated = true;
        }

        public void Subscribe<T>(IHandleMessage<T> subscriber)
        {
            SafeMessageBus<T>.Subscribe(subscriber);
        }

        public void Unsubscribe<T>(IHandleMessage<T> subscriber)
        {
            SafeMessageBus<T>.Unsubscribe(subscriber);
        }

        public void Subscribe<T>(Action<object, T> callback)
        {
            UnsafeMessageBus<T>.Event += callback;
        }

        public void Unsubscribe<T>(Action<object, T> callback)
        {
            UnsafeMessageBus<T>.Event -= callback;
        }

        public void Post<T>(object sender, T message)
        {
            SafeMessageBus<T>.Post(sender, message);
            UnsafeMessageBus<T>.Post(sender, message);
        }

        private static class SafeMessageBus<T>{
            private static readonly List<WeakReference> Handlers = new List<WeakReference>();

            /// <summary>
            /// Subscribing the same handler twice adds two references, so it is called twice per
            /// post; Unsubscribe removes every copy.
            /// </summary>
            public static void Subscribe(IHandleMessage<T> handler)
            {
                lock (Handlers)
                    Handlers.Add(new WeakReference(handler));
            }

            public static void Unsubscribe(IHandleMessage<T> handler)
            {
                lock (Handlers)
                    Handlers.RemoveAll((wr) => ReferenceEquals(wr.Target, handler));
            }

            public static void Post(object sender, T parameter){
                WeakReference[] handlers;

                lock (Handlers){
                    if (Handlers.Count == 0) return;
                    // Handlers run on a snapshot taken under the lock, so they may subscribe or
                    // unsubscribe during a post without changing this loop.
                    handlers = Handlers.ToArray();
                }

                for (var i = 0; i < handlers.Length; ++i){
                    var handler = handlers[i];

                    if (handler.IsAlive){
                        try{
                            ((IHandleMessage<T>)handler.Target).Handle(sender, parameter);
                        }
                        catch (Exception e){
                            Debug.LogErrorFormat("[StaticMessageBus] Post: {0}", e);
                        }
                    }
                    else{
                        // References whose target has been collected are pruned as the loop meets
                        // them.
                        lock (Handlers)
                            Handlers.Remove(handler);
                    }
                }
            }
        }

        private static class UnsafeMessageBus<T>{
            public static event Action<object, T> Event;

            public static void Post(object sender, T parameter)
            {
                // Copying the event first keeps a concurrent unsubscribe from nulling it between
                // the check and the call; an exception here stops the remaining callbacks and
                // reaches the poster.
                var handler = Event;
                if (handler != null)
                    handler(sender, parameter);
            }
        }
    }
}
