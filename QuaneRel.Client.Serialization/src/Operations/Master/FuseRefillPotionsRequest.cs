
/*
 * Asks to fuse refill potions a given number of times.
 */
namespace QuaneRel.Operations.Master
{
    public class FuseRefillPotionsRequest : Operation
    {
        public FuseRefillPotionsRequest()
        {
        }

        /// <summary>
        /// Stores the count as given; zero or a negative count is not rejected here.
        /// </summary>
        public FuseRefillPotionsRequest(int refillCount)
        {
                RefillCount = refillCount;
        }

        [DataMember(Code = 0)]
        public int RefillCount { get; set; }

    }
}
