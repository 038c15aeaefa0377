/*
 * Builds the menu's hero list, keyed by class id: one IdleHero per owned character, plus one per
 * playable class the user has no character of. Unowned classes get placeholder Character objects
 * with Id -1, and these become locked heroes. The combined list is sorted by required level and
 * then class id. Heroes are then resolved from the Ninject kernel one at a time, each after the
 * IdleHeroViewModule is given that hero's class id, and the result is kept in Heroes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Common.GameBalance;
using Ninject;
using Ninject.Parameters;
using UnityClient;
using Aqla.DtoHelpers;
using UnityClient.Heroes;

namespace QuaneRel.UI.Menu.Heroes
{
    public class HeroesCreator
    {

        private readonly INetworkManager _networkManager;
        private readonly IKernel _kernel;
        private readonly IdleHeroViewModule _idleHeroViewModule;
        private Dictionary<int, IdleHero> _idleHeroes;
        
        public HeroesCreator(INetworkManager networkManager, IKernel kernel)
        {
            _networkManager = networkManager;
            _kernel = kernel;
            // First throws if no loaded module has that name, and the as cast yields null if the
            // named module is of another type.
            _idleHeroViewModule = kernel.GetModules().First(m=>m.Name.Equals("IdleHeroViewModule")) as IdleHeroViewModule;
        }

        /// <summary>
        /// Null until CreateIdleHeroes runs. Each call replaces it with a new dictionary.
        /// </summary>
        public Dictionary<int, IdleHero> Heroes => _idleHeroes;

        public Dictionary<int, IdleHero> CreateIdleHeroes()
        {
            _idleHeroes = new Dictionary<int, IdleHero>();
            List<Character> allClassesList = new List<Character>();
           
            Character selectedCharacter = _networkManager.Client.User.DbEntity.SelectedCharacter;
            Iesi.Collections.Generic.ISet<Character> characters = _networkManager.Client.User.DbEntity.Characters;
            // Starts as every playable class. Removing each owned character's class leaves only
            // the classes that will be shown as locked.
            List<CharacterClass> lockedClassesList = _networkManager.Client.StaticData.Classes.Values.ToList().Where(c => c.Playable).ToList();

            foreach (Character character in characters)
            {
                // Remove returns false without error for a class not in the list, such as a
                // non-playable one, yet the character is still added.
                lockedClassesList.Remove(character.PublicInfo.Class);
                SimpleLogger.Logger.Log("lockedClassesList remove "+character.PublicInfo.Class.Name, false);
                allClassesList.Add(character);
            }

            SimpleLogger.Logger.Log("lockedClassesList count = "+lockedClassesList.Count, false);
            foreach (CharacterClass heroClass in lockedClassesList)
            {
                allClassesList.Add(GetLockedCharacterByHeroClass(heroClass));
            }

            allClassesList.Sort(new CharacterComparer());
            
            foreach (Character character in allClassesList)
            {
                // Id -1 marks a placeholder from GetLockedCharacterByHeroClass, so it is created
                // locked. Every other character is created unlocked.
                IdleHero idleHero = (character.Id == -1)? CreateIdleHero(character, false) : CreateIdleHero(character, true);
                // Add throws ArgumentException if two characters share a class id.
                _idleHeroes.Add(character.PublicInfo.ClassId, idleHero);
            }

            return _idleHeroes;
        }

        private Character GetLockedCharacterByHeroClass(CharacterClass heroClass)
        {
            Character character = new Character();
            character.Configure(_networkManager.Client.StaticData, (QuaneRel.Db.Model.Entities.User)_networkManager.Client.User);
            // Id -1 is the marker CreateIdleHeroes checks to create this hero locked.
            character.Id = -1;
            character.PublicInfo.ClassId = heroClass.Id;
            character.PublicInfo.Class.Name = heroClass.Name;

            character.PublicInfo.CurrentStock = new Ref<StockV>();

            return character;
        }

        private IdleHero CreateIdleHero(Character character, bool unlocked)
        {
            // The module's class id is set just before each resolution, so it holds this
            // character's class while the kernel builds the IdleHero. The ConstructorArgument
            // names must match the IdleHero constructor's parameter names.
            _idleHeroViewModule.SetClassId(character.PublicInfo.ClassId);
            IdleHero idleHero = _kernel.Get<IdleHero>(new ConstructorArgument("character", character), new ConstructorArgument("unlocked", unlocked));
            return idleHero;
        }

        private class CharacterComparer : IComparer<Character>
        {
            /// <summary>
            /// Orders by class ReqLevel ascending, then by class Id ascending. For example,
            /// ReqLevel 1 sorts before 5, and at equal ReqLevel Id 2 sorts before Id 4. Returns 0
            /// only when both level and Id are equal.
            /// </summary>
            public int Compare(Character c1, Character c2)
            {
                if (c1.PublicInfo.Class.ReqLevel > c2.PublicInfo.Class.ReqLevel)
                    return 1;
                if (c1.PublicInfo.Class.ReqLevel < c2.PublicInfo.Class.ReqLevel)
                    return -1;
                if (c1.PublicInfo.Class.ReqLevel == c2.PublicInfo.Class.ReqLevel)
                {
                    if (c1.PublicInfo.Class.Id > c2.PublicInfo.Class.Id)
                        return 1;
                    if (c1.PublicInfo.Class.Id < c2.PublicInfo.Class.Id)
                        return -1;
                }
                return 0;
            }
        }
    }
}
