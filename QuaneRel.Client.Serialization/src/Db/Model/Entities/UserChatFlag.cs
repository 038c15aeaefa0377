/*
 * Flags a target user in chat, with an optional guild id and the chat message type.
 */
using System;

using AqlaSerializer;

namespace QuaneRel.Db.Model.Entities
{
	[SerializableType(ModelId = 3), Serializable]
	public class UserChatFlag
	{
	    public virtual Int32 TargetUserId {get;set;}
	    public virtual Int32? ChatGuildId {get;set;}
		public virtual ChatMessageType ChatType { get; set; }
	}
}
