/*
 * Backs one tier row: its number, minimum rating, flag icon, whether it is the player's tier,
 * whether it is last, and one tile per talent. The constructor fills the tiles, skipping abilities
 * whose name was already added. Configure sizes the grid cells and switches scrolling on or off.
 * It needs GridTransformProperty and ScrollTransformProperty to be bound first, because Grid and
 * Scroll stay null until then.
 */
using System.Collections.Generic;
using EZData;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Talents;
using QuaneRel.UI.Menu.Tiers;
using SimpleLogger;
using UnityEngine;
using UnityEngine.UI;

namespace QuaneRel.UI.Menu.Tiers {
	public class TierContext : EZData.Context {
		private readonly TierManager _tierManager;
		private GridLayoutGroup _grid;
		private ScrollRect _scroll;
		/// <summary>
		/// Large cells are 100x100 with spacing 6, small ones 50x50 with spacing 3.
		/// </summary>
		private readonly Vector2 maxCellSize = Vector2.one * 100;
		private readonly Vector2 maxSpasing = Vector2.one * 6;
		private readonly Vector2 minCellSize = Vector2.one * 50;
		private readonly Vector2 minSpasing = Vector2.one * 3;

		private readonly Property<Transform> _privateGridTransformProperty =
			new Property<Transform>();

		public Property<Transform> GridTransformProperty {
			get { return _privateGridTransformProperty; }
		}

		public GridLayoutGroup Grid {
			get {
				// Resolved from the bound transform on first use and then cached. A transform
				// bound later does not replace a cached grid.
				if (_grid == null && GridTransformProperty.GetValue() != null) {
					_grid = GridTransformProperty.GetValue().GetComponent<GridLayoutGroup>();
				}
				return _grid;
			}
		}

		private readonly Property<Transform> _privateScrollTransformProperty =
			new Property<Transform>();

		public Property<Transform> ScrollTransformProperty {
			get { return _privateScrollTransformProperty; }
		}

		public ScrollRect Scroll {
			get {
				if (_scroll == null && ScrollTransformProperty.GetValue() != null) {
					_scroll = ScrollTransformProperty.GetValue().GetComponent<ScrollRect>();
				}
				return _scroll;
			}
		}

		private readonly Property<int> _privateNumberProperty = new Property<int>();

		public Property<int> NumberProperty {
			get { return _privateNumberProperty; }
		}

		public int Number {
			get { return NumberProperty.GetValue(); }
			set { NumberProperty.SetValue(value, false); }
		}

		private readonly Property<int> _privateMinRatingProperty = new Property<int>();

		public Property<int> MinRatingProperty {
			get { return _privateMinRatingProperty; }
		}

		public int MinRating {
			get { return MinRatingProperty.GetValue(); }
			set { MinRatingProperty.SetValue(value, false); }
		}

		private readonly Property<string> _privateIconProperty = new Property<string>();

		public Property<string> IconProperty {
			get { return _privateIconProperty; }
		}

		public string Icon {
			get { return IconProperty.GetValue(); }
			set { IconProperty.SetValue(value, false); }
		}

		private readonly Property<bool> _privateCurrentTierProperty = new Property<bool>();

		public Property<bool> CurrentTierProperty {
			get { return _privateCurrentTierProperty; }
		}

		public bool CurrentTier {
			get { return CurrentTierProperty.GetValue(); }
			set { CurrentTierProperty.SetValue(value, false); }
		}

		private readonly Property<bool> _privateLastProperty = new Property<bool>();

		public Property<bool> LastProperty {
			get { return _privateLastProperty; }
		}

		public bool Last {
			get { return LastProperty.GetValue(); }
			set { LastProperty.SetValue(value, false); }
		}

		private readonly Collection<BriefTalentContext> _privateTalents =
			new Collection<BriefTalentContext>();

		public Collection<BriefTalentContext> Talents {
			get { return _privateTalents; }
		}

		public TierContext(int number, int minRating, bool last, TierManager tierManager, TalentService talentService, TalentInfoPopup infoPopup) {
			_tierManager = tierManager;
			Number = number;
			MinRating = minRating;
			var currentUserTier = _tierManager.GetPlayerCurrentTier();
			// Computed once here, so this flag does not follow a later change in the player's
			// rating.
			CurrentTier = currentUserTier == number;
			Last = last;
			// For example, tier 3 uses the sprite name "tier_flag_3".
			Icon = "tier_flag_" + number;

			// Names already turned into tiles. When two abilities share a name, only the first in
			// list order gets a tile, and its id decides the locked state.
			var readyTalents = new HashSet<string>();
			var tierTalents = talentService.GetAllTalentsByTier(number);
			for (int i = 0, listCount = tierTalents.Count; i < listCount; i++) {
				var staticAbility = tierTalents[i];
				if (readyTalents.Contains(staticAbility.Name)) {
					continue;
				}

				Talents.Add(new BriefTalentContext(staticAbility, talentService.IsTalentLocked(tierTalents[i].Id), infoPopup, talentService, tierManager));
				readyTalents.Add(staticAbility.Name);
			}
		}

		public void Configure() {
			// More than 12 tiles switches to small cells; for example, 13 tiles get 50x50 cells
			// with spacing 3.
			if (Talents.Count > 12) {
				Grid.cellSize = minCellSize;
				Grid.spacing = minSpasing;
			}
			else {
				Grid.cellSize = maxCellSize;
				Grid.spacing = maxSpasing;
			}

			// Rows are counted at 8 tiles each and measured with small-cell height plus spacing.
			// For example, 20 tiles give ceil(2.5) = 3 rows × 53 = 159, so scrolling is on when
			// the viewport is shorter than 159.
			Scroll.enabled = ((Mathf.Ceil(Talents.Count / 8f) * (minCellSize.y + minSpasing.y)) > ((RectTransform)Scroll.transform).rect.height);
		}

		public void ShowInfo() {
			_tierManager.ShowTierInfoPopup(Number);
		}
	}
}
