/*
 * Mutable struct carrying a single value for a handler.
 */
namespace QuaneRel.Shared
{
    public struct OneArgHandlerArgs<T>
    {
        public T Value { get; set; }

        public OneArgHandlerArgs(T value): this()
        {
            Value = value;
        }
    }
}
