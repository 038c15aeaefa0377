/*
 * Response to an auth-key restore, carrying a token byte array, the user's published info and an
 * info level. The three-argument constructor rejects a null token; the parameterless one leaves
 * every field unset.
 */
using QuaneRel.Db.Model.Entities;
using System;

namespace QuaneRel.Operations.Master
{	
	public class RestoreAuthKeyResponse
	{
		[DataMember(Code = 0)]
		public byte[] Token { get; set; }

		[DataMember( Code = 1 )]
		public User.PublishedInfo Info { get; set; }

		[DataMember( Code = 2 )]
		public int InfoLevel { get; set; }

		/// <summary>
		/// Token must be non-null.
		/// </summary>
		public RestoreAuthKeyResponse(byte[] token, User.PublishedInfo info, int infoLevel) {
			if (token == null)
				throw new ArgumentNullException("token");
			Token = token;
			Info = info;
			InfoLevel = infoLevel;
		}

		public RestoreAuthKeyResponse() {
		}

		public override string ToString()
		{
			// A null Token prints as length 0 rather than throwing; the user id comes from Info.
			return "AuthKeyResponse, token length: " + (Token == null ? 0 : Token.Length) + ", uid: " + Info.Id;
		}
	}
}
