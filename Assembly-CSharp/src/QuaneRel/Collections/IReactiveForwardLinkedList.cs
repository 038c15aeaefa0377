using UniRx;

namespace QuaneRel.Collections
{
    /// <summary>
    /// A sequence of states walked forward one at a time; the current state is observable.
    /// </summary>
    public interface IReactiveForwardLinkedList<T> : IReadOnlyReactiveProperty<T>
    {
        bool HasNext { get; }
        void ToHead();
        void Next();
    }
}
