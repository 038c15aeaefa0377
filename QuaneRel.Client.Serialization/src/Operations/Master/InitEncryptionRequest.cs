
/*
 * Sends the client's key bytes and a one-byte mode to begin encryption. The key is required and
 * the mode is optional.
 */
namespace QuaneRel.Operations.Master
{
    public class InitEncryptionRequest : Operation
    {
        [DataMember(Code = 1, IsOptional = false)]
        public byte[] ClientKey { get; set; }

        [DataMember(Code = 2, IsOptional = true)]
        public byte Mode{ get; set; }

        /// <summary>
        /// This type has only this constructor, so every instance is built with both a key and a
        /// mode.
        /// </summary>
        public InitEncryptionRequest(byte[] clientKey, byte mode)
        {
            ClientKey = clientKey;
            Mode = mode;
        }
    }
}
