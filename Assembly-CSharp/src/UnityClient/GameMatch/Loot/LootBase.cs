using Uniject;

namespace UnityClient.GameMatch.Loot
{
    /// <summary>
    /// Loot pickup made by the match objects factory; the model of each kind is parented under
    /// Transform.
    /// </summary>
    public class LootBase : TestableComponent
    {
        public LootBase(TestableGameObject obj, ITransform transform)
            : base(obj)
        {
            Transform = transform;
        }

        public ITransform Transform { get; private set; }
    }
}
