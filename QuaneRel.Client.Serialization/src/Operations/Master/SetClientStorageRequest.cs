/*
 * Request storing client-side pairs of string keys and byte-array values, sent as one dictionary
 * under code 0.
 */
using System.Collections.Generic;

namespace QuaneRel.Operations.Master
{
	public class SetClientStorageRequest : Operation
	{
		public SetClientStorageRequest() {
		}

		public SetClientStorageRequest(Dictionary<string, byte[]> pairs) {
			Pairs = pairs;
		}

		[DataMember(Code = 0)]
		public Dictionary<string, byte[]> Pairs {
			get;
			set;
		}
	}
}
