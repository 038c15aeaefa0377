/*
 * Sends a rating result as one byte, exposed as RateUsResultType.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
    public class RateUsRequest : Operation
    {
        public RateUsRequest()
        {
        }

        [DataMember(Code = 0)]
        public byte Result { get; set; }

        /// <summary>
        /// Casts both ways with no range check, so an enum value above 255 loses its high bits when
        /// stored.
        /// </summary>
        public RateUsResultType ResultCasted
        {
            get { return (RateUsResultType)Result;}
            set { Result = (byte)value; }
        }
    }
}
