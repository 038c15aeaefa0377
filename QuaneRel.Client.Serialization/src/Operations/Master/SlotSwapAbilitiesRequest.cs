/*
 * Request to swap two abilities identified by their ability info ids.
 */
using QuaneRel.Db.Model.Entities;

namespace QuaneRel.Operations.Master
{
	public class SlotSwapAbilitiesRequest : Operation
	{
		public SlotSwapAbilitiesRequest()
		{
		}


		public SlotSwapAbilitiesRequest(int abilityInfoIdA, int abilityInfoIdB)
		{
			AbilityInfoIdA = abilityInfoIdA;
			AbilityInfoIdB = abilityInfoIdB;
		}

		[DataMember(Code = 0)]
		public int AbilityInfoIdA
		{
			get;
			set;
		}

		[DataMember(Code = 1)]
		public int AbilityInfoIdB
		{
			get;
			set;
		}

		/// <summary>
		/// Exchanges only the sort tokens and selected flags of two user abilities; if a has token
		/// 3 and is selected while b has token 7 and is not, afterwards a has 7 and is not
		/// selected, and b has 3 and is.
		/// </summary>
		public static void PerformSwap(UserAbility a, UserAbility b)
		{
			int swapToken = a.ClientSortToken;
			a.ClientSortToken = b.ClientSortToken;
			b.ClientSortToken = swapToken;

			bool swapIsSelected = a.IsSelected;
			a.IsSelected = b.IsSelected;
			b.IsSelected = swapIsSelected;
		}
		
	}
}
