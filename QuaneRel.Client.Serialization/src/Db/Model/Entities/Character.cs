/*
 * Character holds one player's per-class record: equipped items, a set of cumulative statistics,
 * and a CharacterPublicInfoHolder with the class id, XP and counters, which the implicit
 * conversion hands out directly. Configure must run first. It passes the static data service and
 * the owning User down to the public info, and the parameterless GetItems, Level, Class and the
 * class-and-level text all read that state. The character's items are the owner's items whose
 * static item class matches PublicInfo.ClassId. The public info keeps a cached copy of the owner's
 * id beside the User reference, writing it between memory fences and reading it back with a
 * volatile read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using AqlaSerializer;
using Iesi.Collections.Generic;
using QuaneRel.Common.GameBalance;
using QuaneRel.Common.GameBalance.Shared;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Db.Model.Services;
using QuaneRel.InGame;
using QuaneRel.Common;

namespace QuaneRel.Db.Model.Entities
{
    [Serializable]
    [SerializableType(ModelId = AModelId.ZeroAqlaAndGenericDto)]
    public class Character
    {
        public virtual Int32 Id { get; set; }

        public virtual UserItem CurrentArmorItem { get; set; }

        public virtual UserItem CurrentWeaponItem { get; set; }

        public virtual DateTime? PowerFreezeStartedAt { get; set; }

        [Obsolete]
        public virtual Int32 BonusAbilitySlots { get; set; }

        public virtual Boolean UsedAtLeastOnce { get; set; }

        public virtual Int32 MatchingScalingThreshold { get; set; }

        /// <summary>
        /// Starts as an empty HashedSet so a new character has a usable collection; the property
        /// setter replaces the whole set rather than copying into it.
        /// </summary>
        Iesi.Collections.Generic.ISet<CharacterStatisticsCumulative> _statisticsCumulative = new HashedSet<CharacterStatisticsCumulative>();

        public virtual Iesi.Collections.Generic.ISet<CharacterStatisticsCumulative> StatisticsCumulative
        {
            get { return _statisticsCumulative; }
            set { _statisticsCumulative = value; }
        }

        private CharacterPublicInfoHolder _publicInfo = new CharacterPublicInfoHolder();

        public virtual CharacterPublicInfoHolder PublicInfo
        {
            get { return _publicInfo; }
            set { _publicInfo = value; }
        }

        /// <summary>
        /// Null-safe: a null Character converts to a null holder instead of throwing, and otherwise
        /// the conversion yields the same PublicInfo instance the property returns.
        /// </summary>
        public static implicit operator CharacterPublicInfoHolder(Character character)
        {
            return character != null ? character.PublicInfo : (CharacterPublicInfoHolder)null;
        }

        private StaticDataService _staticData;

        /// <summary>
        /// Both arguments are required. The service is stored here for GetItems and handed to
        /// PublicInfo, whose Level, Class and ToString depend on it, and the user becomes
        /// PublicInfo.User, which also updates the cached UserId.
        /// </summary>
        public virtual void Configure(StaticDataService staticData, User user)
        {
            if (staticData == null)
                throw new ArgumentNullException("staticData");

            if (user == null)
                throw new ArgumentNullException("user");

            _staticData = staticData;
            _publicInfo.Configure(staticData);
            _publicInfo.User = user;
        }

        public virtual IEnumerable<UserItem> GetItems()
        {
            // Reads the service and user stored by Configure, so Configure must have run before
            // this overload is used.
            return GetItems(_staticData, _publicInfo.User);
        }

        public override string ToString()
        {
            // Example: a configured character of a class named Scout at level 5 with Id 12 prints
            // "Scout (lvl 5) (id 12)"; when unconfigured, the holder part falls back to its type
            // name.
            return (PublicInfo != null ? PublicInfo.ToString() : base.ToString()) + " (id " + Id + ")";
        }

        /// <summary>
        /// Lazy filter: each enumeration walks user.Items and keeps an item when the static record
        /// for its ItemInfoId has the class in PublicInfo.ClassId, so the result reflects the
        /// user's items at the time of enumeration.
        /// </summary>
        public virtual IEnumerable<UserItem> GetItems(IBalanceData staticData, User user)
        {
            return user.Items.Where(
                (it) =>
                staticData.Items[it.ItemInfoId].Class.Id == PublicInfo.ClassId);
        }
    } // class Character

    [Serializable]
    [SerializableType(ModelId = AModelId.ZeroAqlaAndGenericDto)]
    public class CharacterPublicInfoHolder
    {
        /// <summary>
        /// Backs UserId and is written both by the User setter and by UserId's own setter, so it
        /// can hold an id while _user is null.
        /// </summary>
        int _cachedUserId;
        private StaticDataService _staticData;

        public void Configure(StaticDataService staticData)
        {
            _staticData = staticData;
        }

        User _user;

        /// <summary>
        /// Sets NewTierMaxNr to 1; the parameterless constructor leaves it at 0, with no user and
        /// class id 0.
        /// </summary>
        public CharacterPublicInfoHolder(User user, Int32 classId)
        {
            NewTierMaxNr = 1;
            User = user;
            ClassId = classId;
        }

        public CharacterPublicInfoHolder() {}

        public virtual Aqla.DtoHelpers.Ref<StockV> CurrentStock { get; set; }

        [NonSerializableMember(ModelId = AModelId.ZeroAqlaAndGenericDto)]
        public virtual int Level
        {
            get
            {
                return _staticData.GameBalance.Player.Class(ClassId).GetCurrentLevelByXP(XP);
            }
        }

        [NonSerializableMember(ModelId = AModelId.ZeroAqlaAndGenericDto)]
        public virtual CharacterClass Class { get { return _staticData.Classes[ClassId]; } }

        public override string ToString()
        {
            // Formats class and level only after Configure; otherwise it returns the default type
            // name and never touches the missing static data.
            return _staticData != null ? Class.Name + " (lvl " + Level + ")" : base.ToString();
        }

        public virtual Int32 NewTierMaxNr { get; set; }

        public virtual Int32 Power { get; set; }

        public virtual Int32 Kills { get; set; }

        public virtual Int32 TotalItemsCollected { get; set; }

        public virtual Int32 TotalQuestsCompleted { get; set; }

        public virtual Int32 TotalFlagsDelivered { get; set; }

        public virtual Int32 TotalFlagsReturned { get; set; }

        public virtual Int32 TotalBattles { get; set; }

        public virtual Int32 Assists { get; set; }

        public virtual Int32 Deaths { get; set; }

        public virtual Int32 RunDistance { get; set; }

        public virtual Int32 Shots { get; set; }
        public virtual Int32 ShotsSuccessed { get; set; }

        public virtual Int32 OneShots { get; set; }

        public virtual Int32 TournamentGoblets { get; set; }
        
        #region Опыт и время жизни в игре
        public virtual Int32 XP
        {
            get;
            set;
        }

        public virtual Int32 TotalLifeTime
        {
            get;
            set;
        }
        #endregion

        public virtual Int32 ClassId { get; set; }

        /// <summary>
        /// Returns LastColorPresetId only while ColorEndAt is set and not earlier than the
        /// reference time, which is the given server time or else the current UTC time. A missing
        /// end time, an elapsed one or a missing preset all give null. Example: with ColorEndAt
        /// 12:00, a reference of 11:00 gives the preset and a reference of 13:00 gives null.
        /// </summary>
        public Int32? GetColorPresetId(DateTime? serverDateTimeUtc = null)
        {
            var color = LastColorPresetId;
            return color != null && (ColorEndAt == null || ColorEndAt.Value < (serverDateTimeUtc ?? DateTime.UtcNow)) ? null : LastColorPresetId;
        }
        public virtual DateTime? ColorEndAt { get; set; }
        public virtual Int32? LastColorPresetId { get; set; }

        public virtual Int32 UserId
        {
            // Volatile read, so a thread sees the id most recently published by the User setter.
            get { return Thread.VolatileRead(ref _cachedUserId); }
            set { _cachedUserId = value; }
        }

        [NonSerializableMember(ModelId = AModelId.Dto)]
        protected internal virtual User User
        {
            get { return _user; }
            set
            {
                Thread.MemoryBarrier();
                _user = value;

                if (value != null)
                    _cachedUserId = value.Id;
                Thread.MemoryBarrier();
            }
        }

        /// <summary>
        /// Binds an owner once. Null throws ArgumentNullException, a different instance from the
        /// current one throws InvalidOperationException, and passing the same instance again is
        /// allowed; the object cast makes the comparison by reference.
        /// </summary>
        public virtual void SetUser(User user)
        {
            if (user == null)
                throw new ArgumentNullException("user");

            if (User != null && (object)User != user)
                throw new InvalidOperationException();

            User = user;
        }
    } // class CharacterPublicInfoHolder
} // namespace QuaneRel.Db.Model.Entities
