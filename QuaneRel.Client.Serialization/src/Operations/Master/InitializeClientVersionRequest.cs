
/*
 * Sends the client's version string to the master.
 */
namespace QuaneRel.Operations.Master
{

    public class InitializeClientVersionRequest : Operation
    {
        public InitializeClientVersionRequest()
        {

        }

        [DataMember(Code = 0)]
        public string ClientVersion { get; set; }
    }
}
