/*
 * Request flagging or unflagging a user; the flag type is stored as an int under code 2, and Type
 * casts to and from it.
 */
using System;
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
	public class SetUserFlaggedRequest : Operation
	{
		public SetUserFlaggedRequest() { }

		[DataMember(Code = 0)]
		public int UserId { get; set; }

		[DataMember(Code = 1)]
		public bool SetFlagged { get; set; }

		[DataMember(Code = 2)]
		public int TypeId { get; set; }

		public UserFlagType Type
		{
			get { return (UserFlagType)TypeId; }
			set { TypeId = (int) value; }
		}
	}
}
