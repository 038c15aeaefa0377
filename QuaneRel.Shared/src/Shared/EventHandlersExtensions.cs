/*
 * Extension methods that invoke a delegate only when it is non-null, so events without subscribers
 * can be raised with no null check at the call site. Overloads taking no args pass
 * EventArgs.Empty.
 */
using System;
using System.Threading;

// ReSharper disable once CheckNamespace
namespace QuaneRel.Shared
{
    public static class EventHandlersExtensions
    {
        public static void Raise<TSender, TArgs>(this TypedEventHandler<TSender, TArgs> d, TSender sender, TArgs args)
        {
            // Full memory fence before the null check and invocation.
            Thread.MemoryBarrier();
            if (d != null) d(sender, args);
        }

        public static void Raise<TSender>(this TypedEventHandler<TSender> d, TSender sender)
        {
            Thread.MemoryBarrier();
            if (d != null) d(sender, EventArgs.Empty);
        }

        public static void Raise<TArgs>(this EventHandler<TArgs> d, object sender, TArgs args) where TArgs : EventArgs
        {
            Thread.MemoryBarrier();
            if (d != null) d(sender, args);
        }

        public static void Raise(this EventHandler d, object sender)
        {
            Thread.MemoryBarrier();
            if (d != null) d(sender, EventArgs.Empty);
        }
    }
}
