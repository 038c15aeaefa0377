/*
 * Represents one chest slot owned by a player: its type id, ability cards, coins, slot index and
 * lock state. ChestType is looked up through balance data, so Configure must be called before it
 * is read. ChestLockStatus turns the opened flag, IsLocked and TimeLock into one status for a
 * given UTC time.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using AqlaSerializer;

using Iesi.Collections.Generic;

using QuaneRel.Common.Shared;
using QuaneRel.Common.GameBalance.Shared;
using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserChest
	{
		public UserChest()
		{
		}

		/// <summary>
		/// Set only by Configure and null until then, so reading ChestType earlier throws.
		/// </summary>
		private IBalanceData _staticData;
		public virtual int Id {get;set;}
		public virtual Int32? ChestTypeId {get;set;}
		/// <summary>
		/// Also throws when ChestTypeId is null, since .Value is read without a check.
		/// </summary>
		public virtual ChestType ChestType { get { return _staticData.ChestTypes[ChestTypeId.Value]; } }
		public virtual Iesi.Collections.Generic.ISet<ChestAbility> Abilities {get;set;} = new HashedSet<ChestAbility>();
		public virtual DateTime? TimeLock {get;set;}
		public virtual Boolean IsLocked {get;set;}
		public virtual IList<ChestSlotState> SlotStates {get;set;}
		public virtual Int32 Coins {get;set;}
		public virtual Boolean IsOpened {get;set;}
		public virtual Boolean IsAutoOpened {get;set;}
		public virtual Int16 SlotIndex {get;set;}

		public virtual Boolean IsValid
		{
			get
			{
				return Id > 0 && ChestTypeId.HasValue;
			}
		}

		public virtual ChestLockStatusType ChestLockStatus(DateTime utcTime)
		{
			if (IsOpened)
			{
				return ChestLockStatusType.Opened;
			}
			else if ((!TimeLock.HasValue && !IsLocked) || TimeLock <= utcTime)
			{
				return ChestLockStatusType.Availible;
			}
			else if (IsLocked)
			{
				return ChestLockStatusType.Locked;
			}
			else
			{
				return ChestLockStatusType.Unlocking;
			}
		}

		public override string ToString()
		{
			return IsValid ? $"ChestId {Id}, tp:{ChestTypeId} idx:{SlotIndex}, co: {Coins}, ao: {IsAutoOpened}, l: {(IsAutoOpened ? "AUTO_OPEN" : IsLocked ? "LOCKED" : (TimeLock ?? DateTime.UtcNow) > DateTime.UtcNow ? $"Awaiting {((TimeLock ?? DateTime.UtcNow) - DateTime.UtcNow).TotalMinutes:F02}min" : "AVAILABLE")}, tl({(Abilities == null ? "Not filled in!)" : $"{Abilities.Count}/{Abilities.Sum(a => a.Cards)}): {string.Join(", ", Abilities.Select(t => t == null ? "NULL(!)" : "a" + t.AbilityId + "/c" + t.Cards).ToArray())}")}"
					: string.Format("Empty chest, type {0}.", ChestTypeId);
		}

		public virtual void Configure(IBalanceData staticData)
		{
			_staticData = staticData;
		}
	}
}
