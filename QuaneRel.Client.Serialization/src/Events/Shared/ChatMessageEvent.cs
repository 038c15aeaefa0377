/*
 * Carries one chat message with the sender's nick, user id and country, plus optional guild name,
 * flag and id. Each serialized property has a numbered DataMember code.
 */
using System;

namespace QuaneRel.Events.Shared
{
	public class ChatMessageEvent : DataContract
	{

		[DataMember(Code = 0)]
		public string Message { get; set; }

		[DataMember(Code = 1)]
		public byte TypeCode { get; set; }

		/// <summary>
		/// Enum view over TypeCode, which is the only one of the two with a DataMember code;
		/// setting Type changes TypeCode.
		/// </summary>
		public ChatMessageType Type
		{
			get { return (ChatMessageType)TypeCode; }
			set { TypeCode = (byte)value; }
		}

		[DataMember(Code = 2, IsOptional = true)]
		public string NickFrom { get; set; }

		[DataMember(Code = 3)]
		public int UserIdFrom { get; set; }

		[DataMember(Code = 4)]
		public string Country { get; set; }

		[DataMember(Code = 5, IsOptional = true)]
		public string GuildName { get; set; }

		[DataMember(Code = 6, IsOptional = true)]
		public string GuildFlag { get; set; }

		[DataMember(Code = 7, IsOptional = true)]
		public int? GuildId { get; set; }

		/// <summary>
		/// The constructor leaves the guild fields unset, so GuildId stays null.
		/// </summary>
		public ChatMessageEvent(string message, ChatMessageType type, string nickFrom, int userIdFrom, string country) {
			Message = message;
			TypeCode = (byte)type;
			NickFrom = nickFrom;
			UserIdFrom = userIdFrom;
			Country = country;
		}

		public ChatMessageEvent() {
		}
	}
}
