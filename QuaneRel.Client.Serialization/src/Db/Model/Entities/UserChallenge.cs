/*
 * Stores a player's progress counter and start time for one static challenge, plus a removed flag.
 */
using System;

using AqlaSerializer;

using QuaneRel.Db.Model.Entities.Static;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserChallenge
	{
		public virtual int Id {get;set;}
		public virtual Challenge Challenge {get;set;}
		public virtual DateTime StartAt {get;set;}
		public virtual Int32 Counter {get;set;}
		public virtual Boolean IsRemoved {get;set;}

		public override string ToString()
		{
			// Falls back to the default type name when Challenge is null, because the formatted
			// text reads Challenge.Id and Challenge.Counter.
			return (Challenge == null) ? base.ToString() : string.Format("UserChallenge {0} of type {1} started at {2}: {3}/{4}", Id, Challenge.Id, StartAt, Counter, Challenge.Counter);
		}
	}
}
