/*
 * Links a player to a static Map and counts the battles fought on it during a smart challenge.
 */
using System;

using AqlaSerializer;

using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserMap
	{
		public virtual int Id {get;set;}
		public virtual Map Map {get;set;}
		public virtual Int32 BattlesDuringSmartChallenge {get;set;}
	}
}
