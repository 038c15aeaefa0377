/*
 * Defines five loot kinds, each built with a model resolved through its Resource attribute path.
 * Every constructor names its game object and parents the model under the loot's transform, so the
 * model moves with it. The kinds differ only in resource path and name.
 */
using Match;
using Uniject;
using UnityClient.GameMatch.Loot;
using UnityEngine;

namespace Match.Loot{
    public class Coin : LootBase
    {
        /// <summary>
        /// The model parameter is named coinModel in every class, but the Resource path gives each
        /// class its own model.
        /// </summary>
        public Coin(TestableGameObject obj, ITransform transform, [Resource("GameEntities/Loot/Coin")] TestableGameObject coinModel)
            : base(obj, transform)
        {
            obj.name = "Coin"; 
            coinModel.transform.Parent = transform;
        }
    }

    public class Crystal : LootBase
    {
        public Crystal(TestableGameObject obj, ITransform transform, [Resource("GameEntities/Loot/Crystal")] TestableGameObject coinModel)
            : base(obj, transform)
        {
            obj.name = "Crystal";
            coinModel.transform.Parent = transform;
        }
    }

    public class ExperiencePoint : LootBase
    {
        public ExperiencePoint(TestableGameObject obj, ITransform transform, [Resource("GameEntities/Loot/XP")] TestableGameObject coinModel)
            : base(obj, transform)
        {
            obj.name = "ExperiencePoint";
            coinModel.transform.Parent = transform;
        }
    }

    public class Potion : LootBase
    {
        public Potion(TestableGameObject obj, ITransform transform, [Resource("GameEntities/Loot/Potion")] TestableGameObject coinModel)
            : base(obj, transform)
        {
            obj.name = "Potion";
            coinModel.transform.Parent = transform;
        }
    }

    public class Life : LootBase
    {
        public Life(TestableGameObject obj, ITransform transform, [Resource("GameEntities/Loot/Life")] TestableGameObject coinModel)
            : base(obj, transform)
        {
            obj.name = "Life";
            coinModel.transform.Parent = transform;
        }
    }
}
