/*
 * Stores a player's item by its static item id, with the upgrade stage and the upgrade's start and
 * end times.
 */
using System;

using AqlaSerializer;

using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserItem
	{
		/// <summary>
		/// Copies only item.Id; upgradeStage defaults to 0.
		/// </summary>
		public UserItem(Item item, int upgradeStage = 0)
		{
			UpgradeStage = upgradeStage;
			ItemInfoId = item.Id;
		}

		public UserItem()
		{
		}

		public virtual int Id {get;set;}
		public virtual Int32 UpgradeStage {get;set;}
		public virtual DateTime? UpgradeStartedAt {get;set;}
		public virtual DateTime? UpgradeEndAt {get;set;}
		public virtual Boolean IsUpgradeQuickDeliveryDone {get;set;}
		public virtual Int32 ItemInfoId {get;set;}
	}
}
