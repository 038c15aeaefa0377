/*
 * Returns the server's key bytes, which may be absent. Unlike its neighbours, this class derives
 * from DataContract.
 */
using QuaneRel.Client.Serialization;

namespace QuaneRel.Operations.Master
{
	public class InitEncryptionResponse : DataContract
    {
        [DataMember(Code = 1, IsOptional = true)]
        public byte[] ServerKey { get; set; }
	}
}
