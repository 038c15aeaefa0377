/*
 * Keeps at most one idle hero alive. Each load destroys the previous hero, asks the Ninject kernel
 * for a new IdleHero with the given character as the "character" constructor argument, and moves
 * it to the fixed position given at construction.
 */
using QuaneRel.Db.Model.Entities;
using Ninject;
using Ninject.Parameters;
using Ninject.Syntax;
using Uniject;
using Uniject.Impl;
using UnityEngine;

namespace UnityClient.Heroes
{
    public class IdleHeroLoaderManager : TestableComponent
    {
        private readonly Vector3 _position;
        private readonly UnityGameObject _unityObj;
        private readonly IKernel _kernel;
        private IdleHero _currentHero;
        public IdleHeroLoaderManager(TestableGameObject obj, Vector3 position, IKernel kernel)
            : base(obj)
        {
            _position = position;
            _unityObj = (UnityGameObject)obj;
            _kernel = kernel;
        }

        public IdleHero LoadHeroByCharacterId(Character character)
        {

            if (_currentHero != null)
            {
                _currentHero.Destroy();
            }
            // Ninject matches ConstructorArgument by parameter name, so it only reaches an
            // IdleHero constructor parameter named "character".
            _currentHero = _kernel.Get<IdleHero>(new ConstructorArgument("character", character));
            _currentHero.Transform.Position = _position;
            return _currentHero;
        }
    }
}
