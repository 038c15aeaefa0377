using System.Linq;
using EZData;
using QuaneRel.Talents;
using UnityClient;

namespace QuaneRel.UI.Menu.Tiers
{
	/// <summary>
	/// The tiers window: one row per chest tier, in order, with the talents each brings.
	/// </summary>
	public class TierScreen : EZData.Context
	{
		private readonly INetworkManager _networkManager;
		private readonly TierManager _tierManager;
		private readonly TalentService _talentService;
		private readonly TalentInfoPopup _infoPopup;

		private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
		private readonly Collection<TierContext> _privateTiers = new Collection<TierContext>();

		public TierScreen(INetworkManager networkManager, TierManager tierManager, TalentService talentService, TalentInfoPopup infoPopup)
		{
			_networkManager = networkManager;
			_tierManager = tierManager;
			_talentService = talentService;
			_infoPopup = infoPopup;
		}

		/// <summary>
		/// Rebuilds the rows, so the current-tier mark follows the player's rating.
		/// </summary>
		public void Configure()
		{
			Tiers.Clear();
			var tiers = _networkManager.Client.StaticData.ChestTiers.Values.OrderBy(t => t.Id).ToList();
			for (int i = 0; i < tiers.Count; i++)
			{
				Tiers.Add(new TierContext(tiers[i].Id, tiers[i].Rating, i == tiers.Count - 1, _tierManager, _talentService, _infoPopup));
			}
		}

		public Collection<TierContext> Tiers
		{
			get { return _privateTiers; }
		}

		public Property<bool> VisibleProperty
		{
			get { return _privateVisibleProperty; }
		}

		public bool Visible
		{
			get { return VisibleProperty.GetValue(); }
			set { VisibleProperty.SetValue(value, false); }
		}
	}
}
