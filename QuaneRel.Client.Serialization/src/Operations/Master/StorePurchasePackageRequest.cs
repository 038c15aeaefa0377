/*
 * Request buying a store package, with its id, a dynamic id and an amount.
 */
namespace QuaneRel.Operations.Master
{
	public class StorePurchasePackageRequest : Operation
	{
		[DataMember(Code = 0)]
		public int PackageId { get; set; }

		[DataMember(Code = 1)]
		public int PackageDynamicId { get; set; }

		[DataMember(Code = 2)]
		public int Amount { get; set; }

		public StorePurchasePackageRequest() {
		}

		/// <summary>
		/// Formats all three values with short p, d and a labels.
		/// </summary>
		public override string ToString()
		{
			return string.Format("p:{0}, d:{1}, a:{2}", PackageId, PackageDynamicId, Amount);
		}
	}
}
