/*
 * Stores a player's amulet together with an integer usage duration, as a model-3 serializable
 * entity with virtual properties.
 */
using System;

using AqlaSerializer;

using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserAmulet
	{
		public virtual int Id {get;set;}
		public virtual Amulet Amulet {get;set;}
		public virtual Int32 UsedDuration {get;set;}
	}
}
