/*
 * Backs one talent tile with bindable name, icon and locked flag. On the first press it builds a
 * detailed TalentContext, caches it, and shows it in the shared info popup. A null ability is
 * logged and replaced by a placeholder, so the tile is still built.
 */
using EZData;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Talents;
using QuaneRel.UI.Menu.Tiers;
using QuaneRel.Utils;
using SimpleLogger;
using UnityEngine;

namespace QuaneRel.UI.Menu.Tiers {
	public class BriefTalentContext : EZData.Context {

		private readonly Property<string> _privateNameProperty = new Property<string>();
		public Property<string> NameProperty
		{
			get
			{
				return _privateNameProperty;
			}
		}

		public string Name
		{
			get
			{
				return NameProperty.GetValue();
			}
			set
			{
				NameProperty.SetValue(value, false);
			}
		}

		private readonly Property<Sprite> _privateIconProperty = new Property<Sprite>();
		public Property<Sprite> IconProperty
		{
			get
			{
				return _privateIconProperty;
			}
		}

		public Sprite Icon
		{
			get
			{
				return IconProperty.GetValue();
			}
			set
			{
				IconProperty.SetValue(value, false);
			}
		}

		private readonly Property<bool> _privateLockedProperty = new Property<bool>();
		public Property<bool> LockedProperty
		{
			get
			{
				return _privateLockedProperty;
			}
		}

		public bool Locked
		{
			get
			{
				return LockedProperty.GetValue();
			}
			set
			{
				LockedProperty.SetValue(value, false);
			}
		}

		private readonly Ability _ability;
		private readonly TalentInfoPopup _infoPopup;
		private readonly TalentService _talentService;
		private readonly TierManager _tierManager;
		private TalentContext _fullContext;

		public BriefTalentContext(Ability ability, bool locked, TalentInfoPopup infoPopup, TalentService talentService, TierManager tierManager) {
			_infoPopup = infoPopup;
			_talentService = talentService;
			_tierManager = tierManager;

			// The placeholder gives Name, Locked and Icon below an object to read from, instead of
			// a null reference.
			if (ability == null) {
				Logger.Log<BriefTalentContext>(Logger.Level.Error, "actual ability == NULL", false);
				ability = new Ability {
					Name = "NULL",
					Class = new CharacterClass { Name = "NULL_CLASS", Id = 0 }
				};
			}
			_ability = ability;
			Name = ability.Name;
			Locked = locked;
			Icon = ability.GetIcon();
		}

		public void OnPress() {
			// The full context is built once and reused. Locked is read only on that first press,
			// so later changes to it do not reconfigure the cached context.
			if (_fullContext == null) {
				_fullContext = new TalentContext();
				if (Locked) {
					// A locked talent is described by its static data and the first chest tier
					// that can drop it, which is 0 when none can.
					_fullContext.ConfigureLocked(_ability, _tierManager.GetTalentTier(_ability));
				}
				else {
					// An unlocked talent is looked up by ability id, which gives the user's own
					// copy with its level.
					_fullContext.ConfigureUnlocked(_talentService.GetTalentByAbilityId(_ability.Id), _ability);
				}
			}

			_infoPopup.Show(_fullContext);
		}
	}
}
