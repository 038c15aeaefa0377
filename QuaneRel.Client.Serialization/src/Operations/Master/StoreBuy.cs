/*
 * Store purchase requests, one class per kind of purchase: amulet, character, character tier,
 * in-app purchase, item, item upgrade and potions. Each implements ITransactionInfo by returning a
 * fixed SharedOperationCodes value from OperationCode, so the purchase kind is known without
 * reading any field. Most carry one id under code 1; potions carry none, and the in-app purchase
 * request carries receipt, reward, payment and transaction details.
 */
using QuaneRel.Common;

namespace QuaneRel.Operations.Master
{
	public class BuyAmuletRequest : Operation, ITransactionInfo
	{
		public BuyAmuletRequest() {
		}

		[DataMember(Code = 1)]
		public int AmuletId
		{
			get;
			set;
		}

		public SharedOperationCodes OperationCode
		{
			get { return SharedOperationCodes.BuyAmulet; }
		}

	}

	public class BuyCharacterRequest : Operation, ITransactionInfo
	{
		public BuyCharacterRequest()
		{
		}

		[DataMember(Code = 1)]
		public int ClassId
		{
			get;
			set;
		}

		public SharedOperationCodes OperationCode
		{
			get { return SharedOperationCodes.BuyCharacter; }
		}
	}

	public class BuyCharacterTierRequest : Operation, ITransactionInfo
	{
		public BuyCharacterTierRequest()
		{
		}

		[DataMember(Code = 1)]
		public int ClassId
		{
			get;
			set;
		}

		public SharedOperationCodes OperationCode
		{
			get { return SharedOperationCodes.BuyCharacterTier; }
		}
	}

	/// <summary>
	/// Its reward and payment properties are virtual, so a subclass can supply their values.
	/// </summary>
	public class BuyIAPRequest : Operation, ITransactionInfo
	{

		public BuyIAPRequest()
		{
		}

		[DataMember(Code = 1)]
		public string ItemId
		{
			get;
			set;
		}

		[DataMember(Code = 2)]
		public string ReceiptData { get; set; }

		public SharedOperationCodes OperationCode
		{
			get { return SharedOperationCodes.BuyIAP; }
		}

		[DataMember(Code = 4)]
		public virtual int Gold { get; set; }

		[DataMember(Code = 5)]
		public virtual int Coins { get; set; }

		[DataMember(Code = 6)]
		public virtual int VipMinutes { get; set; }

		[DataMember(Code = 7)]
		public byte IAPTypeId { get; set; }

		[DataMember(Code = 8)]
		public virtual decimal PaidMoney { get; set; }

		[DataMember(Code = 9)]
		public virtual string PaidCurrency { get; set; }

		/// <summary>
		/// Enum view over IAPTypeId, which alone carries a DataMember code.
		/// </summary>
		public Db.Model.Entities.Static.IAPTypeEnum IAPType
		{
			get { return (Db.Model.Entities.Static.IAPTypeEnum)IAPTypeId; }
			set { IAPTypeId = (byte)value; }
		}

		[DataMember(Code = 10)]
		public virtual int VipBalancePoints { get; set; }

		[DataMember(Code = 11, IsOptional = true)]
		public virtual string TransactionId { get; set; }

		/// <summary>
		/// Enum view over IapRequestCode, stored as a byte under optional code 12.
		/// </summary>
		public IapRequestModeEnum IapRequestMode
		{
			get { return (IapRequestModeEnum)IapRequestCode; }
			set { IapRequestCode = (byte)value; }
		}

		[DataMember(Code = 12, IsOptional = true)]
		public virtual byte IapRequestCode
		{
			get;
			set;
		}

		public override string ToString()
		{
			// Receipt and transaction id print only as true or false for whether they are
			// non-empty, never as their contents.
			return string.Format("BuyIAPRequest: t:{0} i:{1}, c:{2}, g:{3}, vm:{4}, vp:{5}, pm:{6}, pc:{7}, rm:{8}, rd:{9}, tr:{10}", IAPType, ItemId, Coins, Gold, VipMinutes, VipBalancePoints, PaidMoney, PaidCurrency, IapRequestMode, !string.IsNullOrEmpty(ReceiptData), !string.IsNullOrEmpty(TransactionId));
		}
	}

	public class BuyItemRequest : Operation, ITransactionInfo
	{

		public BuyItemRequest()
		{
		}

		[DataMember(Code = 1)]
		public int ItemId
		{
			get;
			set;
		}

		public SharedOperationCodes OperationCode
		{
			get { return SharedOperationCodes.BuyItem; }
		}
	}

	public class BuyItemUpgradeRequest : Operation, ITransactionInfo
	{

		public BuyItemUpgradeRequest()
		{
		}

		[DataMember(Code = 1)]
		public int UserItemId
		{
			get;
			set;
		}

		[DataMember(Code = 3)]
		public bool Quick
		{
			get;
			set;
		}

		public SharedOperationCodes OperationCode
		{
			get { return SharedOperationCodes.BuyItemUpgrade; }
		}
	}

	/// <summary>
	/// Carries no fields; OperationCode alone identifies the purchase.
	/// </summary>
	public class BuyPotionsRequest : Operation, ITransactionInfo
	{

		public BuyPotionsRequest()
		{
		}

		public SharedOperationCodes OperationCode
		{
			get { return SharedOperationCodes.BuyPotions; }
		}
	}
}
