/*
 * Flags a user profile, storing the target user id, a message, and the target's nickname and
 * signature.
 */
using System;

using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserProfileFlag
	{
		public virtual Int32 TargetUserId { get; set; }
		public virtual String Message { get; set; }
		public virtual String TargetNickname { get; set; }
		public virtual String TargetSignature { get; set; }
	}
}
