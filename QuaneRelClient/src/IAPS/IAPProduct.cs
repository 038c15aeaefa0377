/*
 * Holds an in-app purchase product's id, title and receipt, and adapts it to IapProductAdapter,
 * whose Id, Title and Receipt overrides read straight from the wrapped product.
 */
using QuaneRel.Client.Purchases.Adapters;
using QuaneRel.Client.Purchases.Products;
using QuaneRel.Db.Model.Entities.Static;
namespace QuaneRel.Client.IAPS
{
	/// <summary>
	/// All three values are set once in the constructor and never change afterwards; null arguments
	/// are stored as given.
	/// </summary>
	public class IAPProduct:IProduct
	{
		private readonly string _id;
		private readonly string _receipt;
		private readonly string _title;
		public IAPProduct(string id, string title, string receipt)
		{
			_id = id;
			_title = title;
			_receipt = receipt;
		}
	
	
		public string Receipt
		{
			get { return _receipt; }
		}
	
		public string Id
		{
			get { return _id; }
		}
	
		public string Title
		{
			get { return _title; }
		}
	}
	
	/// <summary>
	/// Adapter exposing an IAPProduct through IapProductAdapter, with the remaining base arguments
	/// fixed at 0, 0.5, "USD" and no class tier.
	/// </summary>
	public class IAPProductAdapter : IapProductAdapter<IAPProduct>
	{
		public IAPProductAdapter(IAPProduct product, IAPTypeEnum iapType, int coins,int gold,int vipMinutes, int offerAdditionalPotionSlots): 
			base(product, iapType, coins, gold, vipMinutes, offerAdditionalPotionSlots, 0, (decimal)0.5, "USD", null)
		{
		}
	
		public override string Id
		{
			get
			{
				return this.Product.Id;
			}
		}
	
		public override string Title
		{
			get
			{
				return this.Product.Title;
			}
		}
	
		public override string Receipt
		{
			get
			{
				return this.Product.Receipt;
			}
		}
	}
}
