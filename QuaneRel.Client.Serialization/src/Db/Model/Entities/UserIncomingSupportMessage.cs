/*
 * Holds one support message for a user within an issue, with the sender id, an optional creation
 * time and a flag for whether it was viewed.
 */
using System;

using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserIncomingSupportMessage
	{
		public virtual Int32 Id {get;set;}
		public virtual Int32 UserId {get;set;}
		public virtual Int32 IssueId {get;set;}
		public virtual String Message {get;set;}
		public virtual DateTime? CreatedAt {get;set;}

		public virtual Int32 SenderId
		{
			get;
			set;
		}

		public virtual Boolean WasViewed
		{
			get;
			set;
		}
	}
}
