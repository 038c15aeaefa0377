/*
 * Request linking a Game Center id, with both fields marked optional. The second constructor
 * argument is stored as ArgsIfAllowUnlinking, so passing null leaves that field null.
 */
using System.Security.Cryptography;
using QuaneRel.Common;

namespace QuaneRel.Operations.Master
{
	public class SetGameCenterRequest : Operation
	{
		public SetGameCenterRequest()
		{
		}

		public SetGameCenterRequest(string gameCenterId, GameCenterAuthArgs argsIfAllowUnlinkingExisting)
		{
			GameCenterId = gameCenterId;
			ArgsIfAllowUnlinking = argsIfAllowUnlinkingExisting;
		}

		[DataMember(Code = 0, IsOptional = true)]
		public string GameCenterId
		{
			get;
			set;
		}

		[DataMember(Code = 1, IsOptional = true)]
		public GameCenterAuthArgs ArgsIfAllowUnlinking
		{
			get;
			set;
		}
	}
}
