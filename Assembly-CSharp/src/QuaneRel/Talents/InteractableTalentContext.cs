/*
 * Backs one talent slot in the collection and deck views. It wraps a nested TalentContext and
 * exposes bindable flags for selection, emptiness, visibility, highlight and drag.
 * SetDataUnlocked, SetDataLocked and SetEmpty fill or clear the slot through TalentService and
 * TierManager. A tap goes through InnerSelect, which either selects the talent in collection mode
 * or, once StartEquip has stored a talent in TalentService.ChosenForReplaceTalent, swaps, equips
 * or replaces into this slot. That chosen state lives in TalentService and is shared by every
 * slot, so StartEquip on the source slot must run before Select on the target slot.
 */
using EZData;
using QuaneRel.Db.Model.Entities;
using QuaneRel.Db.Model.Entities.Static;
using QuaneRel.UI.Menu.Tiers;
using Ninject;
using SimpleLogger;
using UnityClient.Messaging;

namespace QuaneRel.Talents
{
    public class InteractableTalentContext : EZData.Context
    {
        /// <summary>
        /// Holds the nested TalentContext so views can bind to its members; the Talent property
        /// reads and writes through it.
        /// </summary>
        public readonly VariableContext<TalentContext> TalentEzVariableContext = new VariableContext<TalentContext>(null);

        /// <summary>
        /// Empty, Visible, IsHighlightAsReplacable and IsDraggable start true, but the constructor
        /// turns the last two off. A new slot is therefore empty, visible, not draggable and not
        /// highlighted.
        /// </summary>
        private readonly Property<bool> _privateSelectedProperty = new Property<bool>();
        private readonly Property<bool> _privateInDeckProperty = new Property<bool>();
        private readonly Property<bool> _privateEmptyProperty = new Property<bool>(true);
        private readonly Property<int> _privateSortTokenProperty = new Property<int>();
        private readonly Property<bool> _privateVisibleProperty = new Property<bool>(true);
        private readonly Property<bool> _privateIsHighlightAsReplacableProperty = new Property<bool>(true);
        private readonly Property<bool> _privateIsDraggableProperty = new Property<bool>(true);
        private readonly TalentService _talentService;
        private readonly TierManager _tierManager;
        /// <summary>
        /// Set by SetBlockDrag; while true, SelectForDrag returns before selecting.
        /// </summary>
        private bool _blockDrag;

        public InteractableTalentContext(TalentService talentService, TierManager tierManager)
        {
            _talentService = talentService;
            _tierManager = tierManager;
            Visible = true;
            IsDraggable = false;
            IsHighlightAsReplacable = false;
        }

        public void SetDataUnlocked(UserAbility userAbility)
        {
            Logger.Log<InteractableTalentContext>("SetData -> talent " + _talentService.GetTalentEntity(userAbility).Name + ", Sort token = " + SortToken);
            Ability ability = _talentService.GetTalentEntity(userAbility);
            // Unlocked data comes from the owned UserAbility plus its static Ability. The viewed
            // flag is then recomputed by the service rather than taken straight from userAbility.
            Talent.ConfigureUnlocked(userAbility, ability);
            Talent.UpdateViewedData(_talentService.IsViewed(userAbility, ability));
            Empty = false;
        }

        public void SetDataLocked(Ability ability)
        {
            Logger.Log<InteractableTalentContext>("SetData -> talent " + ability.Name + ", Sort token = " + SortToken);
            // Locked talents have no UserAbility; their tier comes from TierManager.
            Talent.ConfigureLocked(ability, _tierManager.GetTalentTier(ability));
            Empty = false;
        }

        public void SetEmpty()
        {
            Logger.Log<InteractableTalentContext>("SetEmplty -> talent " + Talent.Ability.Name + ", Sort token = " + SortToken);
            // Clears the slot flags and drops the UserAbility from the nested context. The Ability
            // stays, and it is what the log line above reads.
            Empty = true;
            IsDraggable = false;
            IsHighlightAsReplacable = false;
            Talent.SetEmpty();
        }

        public void SetBlockDrag(bool block)
        {
            _blockDrag = block;
        }

        #region select

        public void Select()
        {
            InnerSelect(true);
        }

        /// <summary>
        /// Drag-start path. It does nothing for locked talents or while drag is blocked; otherwise
        /// it runs the same selection with Selected written as false.
        /// </summary>
        public void SelectForDrag()
        {
            if (Talent.Locked || _blockDrag)
            {
                return;
            }

            InnerSelect(false);
        }

        /// <summary>
        /// The selected argument is written to Selected only in collection mode, and replacement
        /// mode ignores it. Example: tapping a filled slot with nothing chosen for replace
        /// publishes the ability on TalentSelected and sets Selected to the argument.
        /// </summary>
        private void InnerSelect(bool selected)
        {
            // An empty slot outside the deck reacts to nothing. An empty deck slot still goes on,
            // because it can receive a talent in replacement mode.
            if (Empty && !InDeck)
            {
                return;
            }

            // Marking viewed and posting the tap message happen before the mode check, so both
            // occur even when no selection follows.
            SetAbilityViewed();

            ((IMessageBusPoster)MessageBus.Global).Post(this, new TalentInCollectionTapMessage());
            // With no talent waiting to be placed, this is ordinary collection selection, skipped
            // for empty slots. Otherwise a locked slot takes no part in replacement.
            if (_talentService.ChosenForReplaceTalent.Value == null)
            {
                if (!Empty)
                {
                    CollectionModeSelect(selected);
                }
            }
            else if (!Talent.Locked)
            {
                ReplacementModeSelect();
            }
        }

        private void CollectionModeSelect(bool selected)
        {
            _talentService.TalentSelected.OnNext(Talent.Ability);
            Logger.Log<InteractableTalentContext>("Select -> talent " + Talent.Ability.Name);
            Selected = selected;
        }

        /// <summary>
        /// Completes a move started by StartEquip, using the chosen talent and whether it came from
        /// the equipped set.
        /// </summary>
        private void ReplacementModeSelect()
        {
            UserAbility talent = _talentService.ChosenForReplaceTalent.Value;
            bool isEquipped = _talentService.ChosenEquippedTalent.Value;
            // Dropping a talent onto its own slot does nothing and keeps the chosen state.
            if (talent == Talent.UserAbility)
            {
                return;
            }

            string log;
            // On a filled slot the two talents swap, and the chosen state is cleared so the next
            // tap is a normal selection.
            if (!Empty)
            {
                log = string.Format("Select -> talent {0}, try to replace with {1}",
                                    _talentService.GetTalentName(Talent.UserAbility),
                                    _talentService.GetTalentName(talent));
                Logger.Log<InteractableTalentContext>(log);
                _talentService.SwapTalents(talent, Talent.UserAbility);
                _talentService.ChosenForReplaceTalent.Value = null;
                _talentService.ChosenEquippedTalent.Value = false;
            }
            else
            {
                // On an empty slot the chosen talent goes into slot SortToken: it is equipped
                // fresh if it came from the collection, or moved if it was already equipped. This
                // branch does not clear the chosen state.
                log = string.Format("Select -> talent, {2} talent {0}, in slot {1}",
                                    _talentService.GetTalentName(talent),
                                    SortToken,
                                    isEquipped ? "replace" : "equip");
                Logger.Log<InteractableTalentContext>(log);
                if (!isEquipped)
                {
                    _talentService.EquipTalent(talent, SortToken);
                }
                else
                {
                    _talentService.ReplaceTalent(talent, SortToken);
                }
            }
        }

        /// <summary>
        /// Empty slots leave Selected untouched.
        /// </summary>
        public void Deselect()
        {
            if (Empty)
            {
                return;
            }
            Logger.Log<InteractableTalentContext>("Deselect -> talent " + Talent.Ability.Name);
            Selected = false;
        }

        #endregion

        /// <summary>
        /// Ninject injects the nested TalentContext through this setter.
        /// </summary>
        [Inject]
        public TalentContext Talent
        {
            get { return TalentEzVariableContext.Value; }
            set { TalentEzVariableContext.Value = value; }
        }

        /// <summary>
        /// Only filled slots post the info tap message and publish the ability on TalentInfoOpened.
        /// </summary>
        public void ShowUpgradeInfo()
        {
            if (Empty)
            {
                return;
            }
            ((IMessageBusPoster)MessageBus.Global).Post(this, new TalentInfoButtonTapMessage());
            Logger.Log<InteractableTalentContext>("ShowUpgradeInfo -> talent " + Talent.Ability.Name);
            _talentService.TalentInfoOpened.OnNext(Talent.Ability);
        }

        /// <summary>
        /// Asks the service to mark an unseen owned talent as viewed. Talents without a UserAbility
        /// and ones already viewed are skipped.
        /// </summary>
        private void SetAbilityViewed()
        {
            if (Talent.UserAbility == null)
            {
                return;
            }
            if (Talent.UserAbility.IsViewed)
            {
                return;
            }
            // The callback reads Talent again when it runs, so it refreshes whatever talent the
            // slot holds at that moment.
            _talentService.SetUserAbilityViewed(Talent.Ability.Id, ()=>
                                                                       {
                                                                           Talent.UpdateViewedData(_talentService.IsViewed(Talent.UserAbility, Talent.Ability));
                                                                       });
        }

        #region drag'n'drop

        /// <summary>
        /// Begins a move by recording this slot's UserAbility and equipped state in TalentService,
        /// where a later Select on the target slot reads them.
        /// </summary>
        public void StartEquip()
        {
            if (Empty)
            {
                return;
            }
            Logger.Log<InteractableTalentContext>("StartEquip -> talent " + _talentService.GetTalentEntity(Talent.UserAbility).Name + ", talent equipped = " + Talent.Equipped);
            _talentService.ChosenForReplaceTalent.Value = Talent.UserAbility;
            _talentService.ChosenEquippedTalent.Value = Talent.Equipped;
        }

        /// <summary>
        /// Only sets IsDraggable to the given value.
        /// </summary>
        public void Swap(bool enabled)
        {
            IsDraggable = enabled;
        }

        /// <summary>
        /// HighlightOn and HightlightOff only drive IsHighlightAsReplacable.
        /// </summary>
        public void HighlightOn()
        {
            IsHighlightAsReplacable = true;
        }

        public void HightlightOff()
        {
            IsHighlightAsReplacable = false;
        }

        #endregion

        #region MVVM properties

        public Property<bool> SelectedProperty { get { return _privateSelectedProperty; } }

        public bool Selected
        {
            get { return SelectedProperty.GetValue(); }
            set { SelectedProperty.SetValue(value); }
        }

        public Property<bool> InDeckProperty { get { return _privateInDeckProperty; } }

        public bool InDeck
        {
            get { return InDeckProperty.GetValue(); }
            set { InDeckProperty.SetValue(value); }
        }

        public Property<bool> EmptyProperty { get { return _privateEmptyProperty; } }

        /// <summary>
        /// Defaults to true; SetDataUnlocked and SetDataLocked clear it, and SetEmpty sets it
        /// again.
        /// </summary>
        public bool Empty
        {
            get { return EmptyProperty.GetValue(); }
            set { EmptyProperty.SetValue(value); }
        }

        public Property<int> SortTokenProperty { get { return _privateSortTokenProperty; } }

        /// <summary>
        /// Slot index passed to EquipTalent and ReplaceTalent when a talent is dropped on an empty
        /// slot. It is not assigned in this class.
        /// </summary>
        public int SortToken
        {
            get { return SortTokenProperty.GetValue(); }
            set { SortTokenProperty.SetValue(value); }
        }

        public Property<bool> VisibleProperty { get { return _privateVisibleProperty; } }

        public bool Visible
        {
            get { return VisibleProperty.GetValue(); }
            set { VisibleProperty.SetValue(value); }
        }

        public Property<bool> IsHighlightAsReplacableProperty { get { return _privateIsHighlightAsReplacableProperty; } }

        public bool IsHighlightAsReplacable
        {
            get { return IsHighlightAsReplacableProperty.GetValue(); }
            set { IsHighlightAsReplacableProperty.SetValue(value); }
        }

        public Property<bool> IsDraggableProperty { get { return _privateIsDraggableProperty; } }

        public bool IsDraggable
        {
            get { return IsDraggableProperty.GetValue(); }
            set { IsDraggableProperty.SetValue(value); }
        }

        #endregion
    }
}
