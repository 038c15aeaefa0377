/*
 * Immutable struct wrapping one value, with implicit conversions both ways, so a T and its wrapper
 * can stand in for each other.
 */
namespace QuaneRel.Shared
{
    public struct EventArg<T>
    {
        public T Data { get; }

        public static implicit operator T(EventArg<T> from)
        {
            return from.Data;
        }

        public static implicit operator EventArg<T>(T from)
        {
            return new EventArg<T>(from);
        }

        public EventArg(T data)
            : this()
        {
            Data = data;
        }
    }
}
