/*
 * Menu-side model of one hero class that the player can view or unlock. It wraps a Character
 * record and builds the class's ability list from static data. Once the hero is unlocked, it also
 * builds Armor objects from the user's items of that class, picks one in delivery or fit state as
 * UpgradingArmor, and orders the list. Stat and unlock properties read the network client's
 * balance and user data on every access. Unlock reloads the character, marks the hero unlocked and
 * reruns Initialize so the armors appear.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using QuaneRel.Client;
using QuaneRel.Common;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using Ninject;
using UniRx;
using UnityClient.Common;
using UnityClient.Store.Armors;
using UnityClient.Unsorted;
using UnityEngine;
using Uniject;

namespace UnityClient.Heroes
{
    public class IdleHero : TestableComponent, IInitializable, ITransformable, IDestoyable
    {
        private Character _character;
        private readonly ITransform _transform;
        public int Index;

        private bool _unlocked;

        private readonly INetworkManager _networkManager;

        private IIdleHeroView _view;

        /// <summary>
        /// The client's static ability table, keyed by id; Initialize sets it.
        /// </summary>
        private IDictionary<int, ComplexAbilitySettings> _settings;

        private List<ComplexAbilitySettings> _characterAbilityBases;

        private readonly List<Store.Armors.Armor> _armors = new List<Store.Armors.Armor>();

        private readonly List<Ability> _abilities = new List<Ability>();

        public IdleHero(TestableGameObject obj, ITransform transform, Character character, INetworkManager networkManager, bool unlocked) : base(obj)
        {
            _transform = transform;
            _networkManager = networkManager;
            _character = character;
            _unlocked = unlocked;
            Obj.name = _character.PublicInfo.Class.Name + "Parent";
        }

        public Character Character
        {
            get { return _character; }
        }

        public int ClassId
        {
            get { return _character.PublicInfo.ClassId; }
        }

        public ITransform Transform
        {
            get { return _transform; }
        }

        public Vector3 Position
        {
            get { return _transform.Position; }
        }

        public List<Store.Armors.Armor> Armors
        {
            get { return _armors; }
        }

        public Store.Armors.Armor UpgradingArmor
        {
            get;
            set;
        }


        public List<Ability> Abilities
        {
            get { return _abilities; }
        }

        public bool Unlocked
        {
            get { return _unlocked; }
            set { _unlocked = value; }
        }

        public bool ReloadCharacter()
        {
            // Matches by class id against the user's current characters. On a match the cached
            // Character is replaced with that copy; with no match the old one stays and the method
            // returns false.
            Character characterLoaded =
                _networkManager.Client.User.DbEntity.Characters.ToList()
                    .Find(c => c.PublicInfo.ClassId == _character.PublicInfo.ClassId);

            if (characterLoaded != null)
            {
                _character = characterLoaded;
                SimpleLogger.Logger.Log("Result TRUE", false);
                return true;
            }
            SimpleLogger.Logger.Log("Result FALSE", false);
            return false;
        }

        internal void ReloadArmor(int armorId)
        {
            // The id must be in Armors: Find returns null for an unknown id, and the Reload call
            // then throws.
            Store.Armors.Armor armor = Armors.Find(a => a.Id == armorId);
            armor.Reload();
        }

	    public IIdleHeroView View
	    {
		    get { return _view; }
	    }

	    public void SetView(IIdleHeroView view)
	    {
			view.SetParent(_transform);
			_view = view;
		}

	    public List<ComplexAbilitySettings> AbilitySettings
	    {
		    get { return _characterAbilityBases; }
	    }

        public void Initialize()
        {
            // Abilities are cleared before being rebuilt, so a second call does not duplicate
            // them.
            _settings = _networkManager.Client.StaticData.Abilities;
            IEnumerable<ComplexAbilitySettings> characterAbilities = from a in _settings.Values
                                                                     where a.DbEntity.Class.Id == _character.PublicInfo.ClassId
                                                                     select a;
            // A fresh settings list and a cleared ability list are filled in the same loop, so the
            // two stay aligned index for index.
            _characterAbilityBases = new List<ComplexAbilitySettings>();
            _abilities.Clear();
            foreach (ComplexAbilitySettings ability in characterAbilities)
            {
                SimpleLogger.Logger.Log("Add ability with id " + ability.DbEntity.Id, false);
                _abilities.Add(ability.DbEntity);
                _characterAbilityBases.Add(ability);
            }
            // A locked hero gets abilities only; armors are built only once it is unlocked, which
            // is why Unlock calls Initialize again.
            if (_unlocked)
            {
                Iesi.Collections.Generic.ISet<UserItem> userItems = _networkManager.Client.User.DbEntity.Items;
                ICollection<Item> allItems = _networkManager.Client.StaticData.Items.Values;

                IEnumerable<int> characterItemIds = from i in allItems
                                                    where i.Class.Id == _character.PublicInfo.ClassId
                                                    select i.Id;

                 // The query is lazy, so characterItemIds is enumerated again for each user item
                 // tested.
                 IEnumerable<UserItem> characterArmors = from u in userItems
                                                         where characterItemIds.Contains(u.ItemInfoId)
                                                        select u;

				foreach (UserItem characterArmor in characterArmors) {
                    // The static item with the matching id supplies the catalogue data for the
                    // Armor wrapper.
                    Item item = allItems.ToList().Find(i => i.Id == characterArmor.ItemInfoId);
					Store.Armors.Armor armor = new Store.Armors.Armor(_networkManager, characterArmor, item, this);
					SimpleLogger.Logger.Log("Add armor with id " + armor.Id, false);
	                _armors.Add(armor);
	                // Only the first armor in delivery or fit state becomes UpgradingArmor, in
	                // user-item order before sorting; a value already set is kept.
	                if (UpgradingArmor == null)
	                {
		                if (armor.IsInDeliveryState || armor.IsInFitState)
		                {
			                UpgradingArmor = armor;
		                }
	                }
                }
                SortArmors();
                SimpleLogger.Logger.Log("Initialize hero, armor count = " + _armors.Count + " abilities count = " + _abilities.Count, false);
            }
        }

        public StockV CurrentStock
        {
            // Recomputed on every read from the class balance, the user, this character and server
            // time, so the value can change between reads.
            get
            {
                return _networkManager.Client.Balance.Player.Class(_character.PublicInfo.ClassId)
                                                                .GetCharacterCurrentStock((User) _networkManager.Client.User,
                                                                                          _character,
                                                                                          _networkManager.Client.ServerUtcNow);
            }
        }

        public StockV BaseStock
        {
            get
            {
                // Base stats depend only on the class, not on the user or the character.
                return _networkManager.Client.Balance.Player.Class(_character.PublicInfo.ClassId).BaseStats;
            }
        }

        public StockV MaxStock
        {
            get { return _networkManager.Client.Balance.Player.Class(_character.PublicInfo.ClassId).GetCharacterMaxStock((User)_networkManager.Client.User,
                                                                                          _character,
                                                                                          _networkManager.Client.ServerUtcNow); }
        }

        public int PlayerRankForUnlock
        {
            get { return _character.PublicInfo.Class.ReqLevel; }
        }

        public bool NeedRankForUnlock
        {
            // True while the user's level is below the class's required level; an equal level is
            // enough to unlock.
            get { return _networkManager.Client.User.DbEntity.Level < _character.PublicInfo.Class.ReqLevel; }
        }

        public bool IsPlayable
        {
            get { return _character.PublicInfo.Class.Playable; }
        }

        public void Unlock()
        {
	        // The purchase sound plays before the unlocked check, so it plays even when the hero
	        // is already unlocked.
	        AudioManager.Instance.PlayUISound(MenuSound.UI.BuyUnit, SoundPriority.Low, false, false);
            if (_unlocked) return;
            if (ReloadCharacter())
            {
                SimpleLogger.Logger.Log("Unlock character " + _character.PublicInfo.Class.Name + " succeed", false);
            }
            else
            {
                SimpleLogger.Logger.Log("Unlock character failed", false);
            }
            // The hero is marked unlocked whether or not the reload found the character; the
            // result changes only the log message.
            _unlocked = true;
            AudioManager.Instance.PlayUISound(MenuSound.UI.UnlockHero, SoundPriority.High, false, false);
            // Because _unlocked is now set, rerunning Initialize loads the armors and rebuilds the
            // abilities.
            Initialize();
        }

        public int CurrentUnlockTier
        {
            get { return _character.PublicInfo.NewTierMaxNr; }
        }

        public string Name
        {
            get { return _character.PublicInfo.Class.Name; }
        }

        public void PlayDemoAnimation()
        {
            _view.PlayDemoAnimation();
        }

        public void Destroy()
        {
            Obj.Destroy();
        }

	    private void SortArmors()
	    {
			_armors.Sort(new ArmorComparer());
			if (_character.PublicInfo.ClassId == 1)
			{
                // After the sort by ascending id, class id 1 moves an armor titled exactly "Sword"
                // to the middle. The target index is taken from the count before removal: with 5
                // armors and the sword at 0, floor(2.5) is 2, so the sword is inserted at position
                // 2 of the 5.
                int swordIndex = _armors.FindIndex(a => a.Title.Equals("Sword"));
				if (swordIndex != -1)
				{
					int newSwordIndex = Mathf.FloorToInt(_armors.Count*0.5f);
					Store.Armors.Armor sword = _armors[swordIndex];
					_armors.RemoveAt(swordIndex);
					_armors.Insert(newSwordIndex, sword);
				}
			}
		}

		class ArmorComparer : IComparer<Store.Armors.Armor>
		{
			public int Compare(Store.Armors.Armor x, Store.Armors.Armor y)
			{
				// Sorts by ascending Id, and equal ids compare as 0. List.Sort is not stable, so
				// armors with equal ids may not keep their order.
				if (x.Id > y.Id) return 1;
				else if (x.Id < y.Id) return -1;
				else return 0;
			}
		}
	}
}
