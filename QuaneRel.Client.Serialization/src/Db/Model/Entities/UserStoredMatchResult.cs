/*
 * Stores one match result: class id, XP, rating and its change, kills, deaths, place, time and the
 * match's Guid.
 */
using System;

using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserStoredMatchResult
	{
		public virtual int Id {get;set;}
		public virtual int ClassId {get;set;}
		public virtual int XP {get;set;}
		public virtual int Rating {get;set;}
		public virtual int Kills {get;set;}
		public virtual int Deaths {get;set;}
		public virtual int Place {get;set;}
		public virtual DateTime Timestamp {get;set;}
		public virtual Guid MatchGuid {get;set;}
		public virtual Int32 RatingDelta {get;set;}
	}
}
