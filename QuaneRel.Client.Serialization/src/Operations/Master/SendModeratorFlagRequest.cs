/*
 * Moderator flag request carrying an id, a message and a chat message type stored as a byte under
 * code 3.
 */
namespace QuaneRel.Operations.Master
{
	public class SendModeratorFlagRequest : Operation
	{
		public SendModeratorFlagRequest() {
		}

		public SendModeratorFlagRequest(int id, string message) {
			Id = id;
			Message = message;
		}

		[DataMember(Code = 0)]
		public int Id {
			get; set;
		}

		[DataMember(Code = 1)]
		public string Message {
			get; set;
		}

		[DataMember(Code = 3)]
		public byte ChatMessageTypeCode {
			get;
			set;
		}

		/// <summary>
		/// Enum view over ChatMessageTypeCode; the two-argument constructor leaves that code at 0.
		/// </summary>
		public ChatMessageType ChatMessageType
		{
			get { return (ChatMessageType) ChatMessageTypeCode; }
			set { ChatMessageTypeCode = (byte) value; }
		}
	}
}
