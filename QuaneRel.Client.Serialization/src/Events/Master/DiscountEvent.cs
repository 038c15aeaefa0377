/*
 * Master event for one discount: an id, a discount type held as a byte code with a typed view, and
 * coin and gold prices.
 */
namespace QuaneRel.Events.Master
{
	public class DiscountEvent : DataContract
	{
		[DataMember(Code = 0)]
		public int Id { get; set; }

		[DataMember(Code = 1)]
		public byte DiscountTypeCode { get; set; }

		public DiscountType DiscountType
		{
			get { return (DiscountType)DiscountTypeCode; }
			set { DiscountTypeCode = (byte)value; }
		}

		[DataMember(Code = 3)]
		public int CoinsPrice { get; set; }

		[DataMember(Code = 4)]
		public int GoldPrice { get; set; }
	}
}
