/*
 * Records one Facebook invite, keeping only its id and a 64-bit target in To.
 */
using System;

using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserFacebookInvite
	{
		public virtual int Id {get;set;}
		public virtual Int64 To {get;set;}
	}
}
