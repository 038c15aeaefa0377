/*
 * Flags a guild profile, keeping the target guild id, a message, and the guild's name and
 * signature as text.
 */
using System;

using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserGuildProfileFlag
	{
		public virtual Int32 TargetGuildId { get; set; }
		public virtual String Message { get; set; }
		public virtual String TargetName { get; set; }
		public virtual String TargetSignature { get; set; }
	}
}
