using System;

using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
	/// <summary>
	/// Represents a user-generated flag
	/// </summary>
	[SerializableType(ModelId = 3), Serializable]
	public class UserFlag
	{
		/// <summary>
		/// A flag raised against TargetUserId, with its kind given by UserFlagType.
		/// </summary>
		public virtual UserFlagType UserFlagType { get; set; }

		public virtual Int32 TargetUserId { get; set; }
	}
}
