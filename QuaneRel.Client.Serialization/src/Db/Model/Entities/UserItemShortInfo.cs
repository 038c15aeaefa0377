/*
 * Carries a reduced copy of a UserItem, namely its Id, item id and upgrade stage; the copying
 * constructor drops the upgrade times.
 */
using System;

using AqlaSerializer;

using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserItemShortInfo
	{
		public UserItemShortInfo(UserItem item)
		{
			Id = item.Id;
			ItemInfoId = item.ItemInfoId;
			UpgradeStage = item.UpgradeStage;
		}

		public UserItemShortInfo()
		{
		}

		public virtual int Id {get;set;}
		public virtual Int32 ItemInfoId {get;set;}
		public virtual Int32 UpgradeStage {get;set;}
	}
}
