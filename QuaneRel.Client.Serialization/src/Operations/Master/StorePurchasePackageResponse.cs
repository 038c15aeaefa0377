
/*
 * Response to a store package purchase, with a short result code, the package id, an item id and
 * gold, all marked optional. Response is an enum view cast to and from ResponseCode.
 */
namespace QuaneRel.Operations.Master
{
	public class StorePurchasePackageResponse
	{
		/// <summary>
		/// Both constructors set only the result code; this one casts the enum to short first.
		/// </summary>
		public StorePurchasePackageResponse(StorePackageOpenResponseType responseCode)
		{
			ResponseCode = (short)responseCode;
		}

		public StorePurchasePackageResponse(short responseCode)
		{
			ResponseCode = responseCode;
		}

		public StorePurchasePackageResponse()
		{
		}

		[DataMember(Code = 0, IsOptional = true)]
		public short ResponseCode { get; set; }

		[DataMember(Code = 1, IsOptional = true)]
		public int PackageId { get; set; }

		[DataMember(Code = 2, IsOptional = true)]
		public int ItemId { get; set; }

		[DataMember(Code = 3, IsOptional = true)]
		public int Gold { get; set; }

		public StorePackageOpenResponseType Response
		{
			get { return (StorePackageOpenResponseType)ResponseCode; }
			set { ResponseCode = (short)value; }
		}

		public override string ToString()
		{
			// Prints the package id, item id and result code, but not Gold.
			return "PurchaisePackageResponse: id " + PackageId + ", ItemId " + ItemId + ", Code " + Response + " (" + ResponseCode + "), ";
		}
	}
}
