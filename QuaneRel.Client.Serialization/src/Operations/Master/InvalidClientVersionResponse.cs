
/*
 * Returns the client version the server requires, as a string.
 */
namespace QuaneRel.Operations.Master
{
    public class InvalidClientVersionResponse
    {
        [DataMember(Code = 0)]
        public string RequiredClientVersion { get; set; }

        /// <summary>
        /// Stores the string as given; null stays null.
        /// </summary>
        public InvalidClientVersionResponse(string requiredClientVersion)
        {
            RequiredClientVersion = requiredClientVersion;
        }

        public InvalidClientVersionResponse()
        {
        }
    }
}
