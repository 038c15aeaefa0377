/*
 * Drives the talent info popup. Show picks the unlocked or locked configuration depending on
 * whether the talent has a UserAbility, then binds the TalentContext and makes the popup visible.
 * Both configure paths set Locked and load the localized max-level warning, and both are virtual
 * so they can be overridden. Close hides the popup and posts a close message on the global message
 * bus.
 */
using EZData;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.Utils;
using SimpleLogger;
using UnityClient.Messaging;

namespace QuaneRel.Talents
{
    public class TalentInfoPopup : EZData.Context
    {
        public readonly VariableContext<TalentContext> TalentEzVariableContext = new VariableContext<TalentContext>(null);

        private readonly Property<bool> _privateVisibleProperty = new Property<bool>();
        private readonly Property<string> _privateDescriptionProperty = new Property<string>();
        private readonly Property<string> _privateRareDescrProperty = new Property<string>();
    
        private readonly Collection<TalentParameterContext> _privateTalentParameters = new Collection<TalentParameterContext>();

        private readonly Property<bool> _privateLockedProperty = new Property<bool>();
        private readonly Property<string> _privateMaxLevelWarningProperty = new Property<string>();

        /// <summary>
        /// Localization key passed to Language.Get, not the displayed text itself.
        /// </summary>
        private const string MAX_LEVEL_WARNING = "MAX_LEVEL_WARNING";

        /// <summary>
        /// Visible to subclasses that override the configure methods.
        /// </summary>
        protected readonly TalentService _talentService;

        public TalentInfoPopup(TalentService talentService)
        {
            _talentService = talentService;
        }

        public virtual void ConfigureUnlocked(UserAbility userAbility)
        {
            Locked = false;
            MaxLevelWarning = Language.Get(MAX_LEVEL_WARNING);

            Logger.Log<TalentInfoPopup>("SetData -> talent " + _talentService.GetTalentEntity(userAbility).Name);
        }

        protected virtual void ConfigureLocked(Ability ability)
        {
            Locked = true;
            MaxLevelWarning = Language.Get(MAX_LEVEL_WARNING);

            Logger.Log<TalentInfoPopup>("SetData -> talent " + ability.Name);
        }

        /// <summary>
        /// Configuration runs before Talent is assigned, so an override sees the incoming talent
        /// only through its argument.
        /// </summary>
        public void Show(TalentContext talent)
        {
            if (talent.UserAbility != null)
            {
                // A non-null UserAbility means an owned talent; otherwise only the static Ability
                // is passed on.
                ConfigureUnlocked(talent.UserAbility);
            }
            else
            {
                ConfigureLocked(talent.Ability);
            }
            Talent = talent;
            Visible = true;
        }

        /// <summary>
        /// Hides the popup first, then posts TalentInfoPopupCloseMessage, so listeners run with the
        /// popup already hidden.
        /// </summary>
        public void Close()
        {
            Logger.Log<TalentInfoPopup>("Close");
            Visible = false;
            ((IMessageBusPoster)MessageBus.Global).Post(this, new TalentInfoPopupCloseMessage());
        }

        #region MVVM properties

        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        public Property<string> DescriptionProperty { get { return _privateDescriptionProperty; } }

        public string Description
        {
            get { return DescriptionProperty.GetValue(); }
            set { DescriptionProperty.SetValue(value); }
        }

        public Property<string> RareDescrProperty { get { return _privateRareDescrProperty; } }

        public string RareDescr
        {
            get { return RareDescrProperty.GetValue(); }
            set { RareDescrProperty.SetValue(value); }
        }

        public Property<bool> LockedProperty { get { return _privateLockedProperty; } }

        public bool Locked
        {
            get { return LockedProperty.GetValue(); }
            set { LockedProperty.SetValue(value); }
        }

        public TalentContext Talent
        {
            get { return TalentEzVariableContext.Value; }
            set { TalentEzVariableContext.Value = value; }
        }

        /// <summary>
        /// Bindable list of parameter rows; the collection instance itself is fixed for the popup's
        /// lifetime.
        /// </summary>
        public Collection<TalentParameterContext> TalentParameters { get { return _privateTalentParameters; } }

        public Property<string> MaxLevelWarningProperty { get { return _privateMaxLevelWarningProperty; } }

        public string MaxLevelWarning
        {
            get { return MaxLevelWarningProperty.GetValue(); }
            set { MaxLevelWarningProperty.SetValue(value); }
        }

        #endregion
    }
}
