using System;
using System.Linq;
using QuaneRel.Common.GameBalance;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using UnityClient.Heroes;

namespace UnityClient.Store.Armors
{
    /// <summary>
    /// One armor piece of a hero and its upgrade cycle: ready for upgrade, in delivery (the
    /// server's timer runs), ready to fit, and back. The state is read from the user item; the
    /// upgrade figures come from the class balance and are refreshed by Reload.
    /// </summary>
    public class Armor
    {
        private readonly INetworkManager _networkManager;
        private readonly Item _item;
        private readonly IdleHero _owner;
        private UserItem _entity;
        private CharacterClassBalance.CharacterItemBalance.ItemUpgradeInfo? _nextUpgrade;
        private CharacterClassBalance.CharacterItemBalance.ItemUpgradeInfo? _previousUpgrade;

        public Armor(INetworkManager networkManager, UserItem entity, Item item, IdleHero owner)
        {
            _networkManager = networkManager;
            _entity = entity;
            _item = item;
            _owner = owner;
            CalculateUpgrades();
        }

        public int Id
        {
            get { return _entity.Id; }
        }

        public string Title
        {
            get { return _item.Name; }
        }

        public UserItem Entity
        {
            get { return _entity; }
        }

        public IdleHero Owner
        {
            get { return _owner; }
        }

        /// <summary>
        /// The next stage (the one being delivered while an upgrade runs); with no stage left,
        /// the last one.
        /// </summary>
        public CharacterClassBalance.CharacterItemBalance.ItemUpgradeInfo ItemUpgradeInfo
        {
            get { return _nextUpgrade ?? PreviousItemUpgradeInfo; }
        }

        public CharacterClassBalance.CharacterItemBalance.ItemUpgradeInfo PreviousItemUpgradeInfo
        {
            get { return _previousUpgrade ?? default(CharacterClassBalance.CharacterItemBalance.ItemUpgradeInfo); }
        }

        private bool IsUpgrading
        {
            get { return _entity.UpgradeStartedAt != null || _entity.IsUpgradeQuickDeliveryDone; }
        }

        public bool IsInDeliveryState
        {
            get { return IsUpgrading && !_entity.IsUpgradeQuickDeliveryDone && RemainDeliveryTime > TimeSpan.Zero; }
        }

        public bool IsInFitState
        {
            get { return IsUpgrading && !IsInDeliveryState; }
        }

        public bool IsReadyForQuickDelivery
        {
            get { return IsInDeliveryState; }
        }

        public bool IsReadyForFit
        {
            get { return IsInFitState; }
        }

        public bool NoUpgrades
        {
            get { return !IsUpgrading && _nextUpgrade == null; }
        }

        /// <summary>
        /// The class level the next stage needs, or -1 when nothing stands in the way.
        /// </summary>
        public int RequiredCharacterLevelForUpgrade
        {
            get
            {
                if (IsUpgrading || _nextUpgrade == null)
                {
                    return -1;
                }
                var level = _nextUpgrade.Value.MinClassLevel;
                return _owner.Character.PublicInfo.Level < level ? level : -1;
            }
        }

        public bool IsReadyForUpgrade
        {
            get { return !IsUpgrading && _nextUpgrade != null && RequiredCharacterLevelForUpgrade == -1; }
        }

        public TimeSpan RemainDeliveryTime
        {
            get
            {
                if (_entity.UpgradeEndAt == null)
                {
                    return TimeSpan.Zero;
                }
                var remain = _entity.UpgradeEndAt.Value - _networkManager.Client.ServerUtcNow;
                return remain > TimeSpan.Zero ? remain : TimeSpan.Zero;
            }
        }

        /// <summary>
        /// From 1 when the delivery starts down to 0 when it is over.
        /// </summary>
        public float RemainDeliveryTimeInPercent
        {
            get
            {
                if (_entity.UpgradeStartedAt == null || _entity.UpgradeEndAt == null)
                {
                    return 0f;
                }
                var total = (_entity.UpgradeEndAt.Value - _entity.UpgradeStartedAt.Value).TotalMilliseconds;
                return total <= 0 ? 0f : (float)(RemainDeliveryTime.TotalMilliseconds / total);
            }
        }

        /// <summary>
        /// Gold to finish the delivery now; it falls as the remaining time does (0 when no
        /// delivery runs).
        /// </summary>
        public int GetInstantDeliveryGoldCost()
        {
            if (!IsInDeliveryState)
            {
                return 0;
            }
            return ItemUpgradeInfo.GetInstantDeliveryGoldCost((int)RemainDeliveryTime.TotalMilliseconds);
        }

        /// <summary>
        /// Takes the user item as the client holds it now and recalculates the upgrade figures.
        /// </summary>
        public void Reload()
        {
            var entity = _networkManager.Client.User.DbEntity.Items.FirstOrDefault(i => i.Id == _entity.Id);
            if (entity != null)
            {
                _entity = entity;
            }
            CalculateUpgrades();
        }

        private void CalculateUpgrades()
        {
            var client = _networkManager.Client;
            var user = client.User.DbEntity;
            var items = client.Balance.Player.Class(_item.Class.Id).Items;
            var stage = _entity.UpgradeStage;
            _nextUpgrade = items.CalculateUpgrade(user, _owner.Character, stage + 1, _item, user.IsVip);
            _previousUpgrade = stage > 0 ? items.CalculateUpgrade(user, _owner.Character, stage, _item, user.IsVip) : null;
        }
    }
}
